/*
 * Builds the dependency injection container with every service registered as a singleton. It then
 * runs SecureConnectService under Topshelf and routes each host event to the matching method.
 * Because every registration is a singleton, all consumers share one instance of each service for
 * the life of the process. The container is built before HostFactory.Run, so the construct
 * callback only resolves an already configured graph.
 */
using Microsoft.Extensions.DependencyInjection;
using Topshelf;
using FenleLio.SecureConnect.Application.Interfaces;
using FenleLio.SecureConnect.Application.Services;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Application.Services.RdpConnection;
using FenleLio.SecureConnect.CloudService.CommandsProcessing.Rdp;
using FenleLio.SecureConnect.CloudService.CommandsProcessing.Update;
using FenleLio.SecureConnect.LifeCycle;
using FenleLio.SecureConnect.Logging;
using FenleLio.SecureConnect.ScheduledTasks;
using FenleLio.SecureConnect.SecureConnectState;
using FenleLio.SecureConnect.Services;

namespace FenleLio.SecureConnect
{
    public static class Program
    {
        public static void Main()
        {
            // Each singleton is created on first request rather than here, so a missing or failing
            // dependency surfaces as an exception only when something resolves it.
            var services = new ServiceCollection()
                .AddSingleton<IHiddenLogger, HiddenLogger>()
                .AddSingleton<ILoggingService, LoggingService>()
                .AddSingleton<ISecureConnectStateManagementService, SecureConnectStateManagementService>()
                .AddSingleton<IApplicationContextDataManager, ApplicationContextDataManager>()
                .AddSingleton<IApplicationConfigurationDataProvider, ApplicationConfigurationDataProvider>()
                .AddSingleton<IRdpConnectionsManagementService, RdpConnectionsManagementService>()
                .AddSingleton<IRdpRequestProcessingService, RdpRequestProcessingService>()
                .AddSingleton<IUpdateRequestProcessingService, UpdateRequestProcessingService>()
                .AddSingleton<IReportLogToServerProcessor, ReportLogToServerProcessor>()
                .AddSingleton<ISignalRConnectionService, SignalRConnectionService>()
                .AddSingleton<IRdpPortStatusProvider, RdpPortStatusProvider>()
                .AddSingleton<ISecureConnectMachinesProvider, SecureConnectMachinesProvider>()
                .AddSingleton<IScheduledTasksManager, ScheduledTasksManager>()
                .AddSingleton<ISecureConnectLifeCycleService, SecureConnectLifeCycleService>()
                .AddSingleton<SecureConnectService>()
                .BuildServiceProvider();

            HostFactory.Run(x =>
            {
                x.Service<SecureConnectService>(s =>
                {
                    // Resolving here means construction failures surface when Topshelf builds the
                    // service, not at registration.
                    s.ConstructUsing(() => services.GetRequiredService<SecureConnectService>());
                    s.WhenStarted(service => service.Start());
                    s.WhenStopped(service => service.Stop());
                    s.WhenPaused(service => service.Pause());
                    s.WhenContinued(service => service.Continue());
                    s.WhenShutdown(service => service.Shutdown());
                    // Returning true reports the power event to Topshelf as handled, whatever
                    // OnPowerEvent does.
                    s.WhenPowerEvent((service, host, powerEvent) =>
                    {
                        service.OnPowerEvent(powerEvent);
                        return true;
                    });
                    s.WhenSessionChanged((service, host, sessionChanged) => service.OnSessionChanged(sessionChanged));
                });
                // These Enable calls make the service accept pause, shutdown, power and session
                // notifications; without them, the matching handlers above are not invoked.
                x.EnablePauseAndContinue();
                x.EnableShutdown();
                x.EnablePowerEvents();
                x.EnableSessionChanged();
                // This is the name under which the service is installed and controlled.
                x.SetServiceName("FenleLio.SecureConnect");
            });
        }
    }
}
