/*
 * Holds the active flag that the watchdog and the activation wait poll and that the ping task
 * clears. The flag is static, so every instance shares it, and it starts false.
 */
namespace FenleLio.SecureConnect.SecureConnectState
{
    public class SecureConnectStateManagementService : ISecureConnectStateManagementService
    {
        private static bool _secureConnectIsActive;

        public bool SecureConnectIsActive()
        {
            return _secureConnectIsActive;
        }

        public void SetInactive()
        {
            _secureConnectIsActive = false;
        }

        public void SetActive()
        {
            _secureConnectIsActive = true;
        }
    }
}
