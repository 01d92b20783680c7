// Stand-in for Topshelf's service configurator. Run starts the service, then takes words on standard
// input in place of the Windows service control manager: pause, continue, shutdown, power CODE,
// session REASON, stop. Ctrl+C stops too; the end of the input does not.
using System;
using System.ServiceProcess;
using System.Threading;

namespace Topshelf
{
    public class ServiceConfigurator<T> where T : class
    {
        private Func<T> _factory;
        private Action<T> _started, _stopped, _paused, _continued, _shutdown;
        private Func<T, HostControl, PowerEventArguments, bool> _powerEvent;
        private Action<T, HostControl, SessionChangedArguments> _sessionChanged;

        public void ConstructUsing(Func<T> factory) => _factory = factory;
        public void WhenStarted(Action<T> started) => _started = started;
        public void WhenStopped(Action<T> stopped) => _stopped = stopped;
        public void WhenPaused(Action<T> paused) => _paused = paused;
        public void WhenContinued(Action<T> continued) => _continued = continued;
        public void WhenShutdown(Action<T> shutdown) => _shutdown = shutdown;
        public void WhenPowerEvent(Func<T, HostControl, PowerEventArguments, bool> powerEvent) => _powerEvent = powerEvent;
        public void WhenSessionChanged(Action<T, HostControl, SessionChangedArguments> sessionChanged) => _sessionChanged = sessionChanged;

        internal void Run(HostConfigurator host)
        {
            var service = _factory();
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };

            _started(service);
            Console.WriteLine($"{host.ServiceName} started. Controls: pause, continue, shutdown, power CODE, session REASON, stop");

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try
                    {
                        if (!Control(host, service, line.Trim().Split(' ')))
                        {
                            stopped.Set();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }) { IsBackground = true }.Start();

            stopped.WaitOne();
            _stopped(service);
        }

        /// <summary>
        /// Hands one control to the service; false when the service is to stop.
        /// </summary>
        private bool Control(HostConfigurator host, T service, string[] words)
        {
            switch (words[0])
            {
                case "stop":
                    return false;
                case "pause" when host.PauseAndContinueEnabled:
                    _paused(service);
                    break;
                case "continue" when host.PauseAndContinueEnabled:
                    _continued(service);
                    break;
                case "shutdown" when host.ShutdownEnabled:
                    _shutdown(service);
                    return false;
                case "power" when host.PowerEventsEnabled:
                    // Here and for session changes the HostControl passed is null, whereas
                    // Topshelf passes a real one; the power callback's bool result is dropped.
                    _powerEvent(service, null, new PowerEventArguments((PowerBroadcastStatus)Enum.Parse(typeof(PowerBroadcastStatus), words[1], true)));
                    break;
                case "session" when host.SessionChangedEnabled:
                    _sessionChanged(service, null, new SessionChangedArguments((SessionChangeReason)Enum.Parse(typeof(SessionChangeReason), words[1], true)));
                    break;
                default:
                    Console.WriteLine($"Not accepted: {string.Join(" ", words)}");
                    break;
            }
            return true;
        }
    }
}
