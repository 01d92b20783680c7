/*
 * Contract for reading this installation's id, activation key and running version.
 */
namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface IApplicationContextDataManager
    {
        string GetSecureConnectId();
        string GetSecureConnectActivationKey();
        string GetSecureConnectVersion();
    }
}
