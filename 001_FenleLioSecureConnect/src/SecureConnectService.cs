using Topshelf;

namespace FenleLio.SecureConnect
{
    /// <summary>
    /// A Topshelf host is meant to call these members for the service lifecycle, for power events
    /// and for session changes.
    /// </summary>
    public class SecureConnectService
    {
        public void Start()
        {

        }

        public void Stop()
        {

        }

        public void Shutdown()
        {

        }

        public void Pause()
        {

        }

        public void Continue()
        {

        }

        public void OnPowerEvent(Topshelf.PowerEventArguments powerEvent)
        {

        }

        public void OnSessionChanged(Topshelf.SessionChangedArguments sessionChanged)
        {

        }
    }
}
