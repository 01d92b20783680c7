/*
 * Contract for lifecycle callbacks: start, stop, shutdown, pause and continue, plus power and
 * session change notifications.
 */
namespace FenleLio.SecureConnect
{
    public interface ISecureConnectLifeCycleService
    {
        void Start();
        void Stop();
        void Shutdown();
        void Pause();
        void Continue();
        void OnPowerEvent(string powerEvent);
        void OnSessionChanged(string sessionEvent);
    }
}
