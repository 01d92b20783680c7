/*
 * Contract for reading and switching the active or inactive state.
 */
namespace FenleLio.SecureConnect.SecureConnectState
{
    public interface ISecureConnectStateManagementService
    {
        bool SecureConnectIsActive();
        void SetInactive();
        void SetActive();
    }
}
