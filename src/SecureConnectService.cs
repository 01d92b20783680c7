/*
 * Forwards each Topshelf lifecycle, power and session call to one injected lifecycle service,
 * which holds all the behavior; the power and session handlers pass on only their event or reason
 * code, converted to a string.
 */
using Topshelf;

namespace FenleLio.SecureConnect
{
    /// <summary>
    /// A Topshelf host is meant to call these members for the service lifecycle, for power events
    /// and for session changes.
    /// </summary>
    public class SecureConnectService
    {
        /// <summary>
        /// Set once in the constructor and used by every forwarding method, so it must be non-null
        /// before Start runs.
        /// </summary>
        private readonly ISecureConnectLifeCycleService _lifeCycleService;

        public SecureConnectService(ISecureConnectLifeCycleService lifeCycleService)
        {
            _lifeCycleService = lifeCycleService;
        }

        public void Start()
        {
            _lifeCycleService.Start();
        }

        public void Stop()
        {
            _lifeCycleService.Stop();
        }

        public void Shutdown()
        {
            _lifeCycleService.Shutdown();
        }

        public void Pause()
        {
            _lifeCycleService.Pause();
        }

        public void Continue()
        {
            _lifeCycleService.Continue();
        }

        public void OnPowerEvent(PowerEventArguments powerEvent)
        {
            // Only EventCode is read from the argument and handed on as text.
            _lifeCycleService.OnPowerEvent(powerEvent.EventCode.ToString());
        }

        public void OnSessionChanged(SessionChangedArguments sessionChanged)
        {
            _lifeCycleService.OnSessionChanged(sessionChanged.ReasonCode.ToString());
        }
    }
}
