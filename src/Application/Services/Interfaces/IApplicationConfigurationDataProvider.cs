/*
 * Contract for the web service address and for locating update builds by version.
 */
namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface IApplicationConfigurationDataProvider
    {
        string GetWebServiceDns();
        string GetNextSecureConnectBuildLocation(string currentVersion);
    }
}
