// Stand-in for Topshelf's host configurator: keeps the service and the controls it accepts.
using System;

namespace Topshelf
{
    public class HostConfigurator
    {
        private Action _run;

        internal string ServiceName { get; private set; }
        internal bool PauseAndContinueEnabled { get; private set; }
        internal bool ShutdownEnabled { get; private set; }
        internal bool PowerEventsEnabled { get; private set; }
        internal bool SessionChangedEnabled { get; private set; }

        public void SetServiceName(string name) => ServiceName = name;
        /// <summary>
        /// Here these flags only gate the console words; Topshelf hands them to the Windows service
        /// control manager as accepted controls.
        /// </summary>
        public void EnablePauseAndContinue() => PauseAndContinueEnabled = true;
        public void EnableShutdown() => ShutdownEnabled = true;
        public void EnablePowerEvents() => PowerEventsEnabled = true;
        public void EnableSessionChanged() => SessionChangedEnabled = true;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _run = () => service.Run(this);
        }

        internal void Run() => _run();
    }
}
