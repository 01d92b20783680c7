/*
 * Drives the service lifetime. Start removes a leftover autoupdater, logs startup details with the
 * activation key masked, and launches a long-running task that starts log-size watching, starts a
 * one-minute watchdog, connects to the web service, waits for activation, and then starts machine
 * sync and pinging. Stop cancels both token sources. When the shared active flag is false, the
 * watchdog calls Stop and then Start, which creates fresh sources and repeats the whole sequence.
 * The scheduled tasks guard against starting twice, so a restart does not duplicate them. The
 * remaining host callbacks only log.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;
using FenleLio.SecureConnect.SecureConnectState;
using FenleLio.SecureConnect.ScheduledTasks;

namespace FenleLio.SecureConnect.LifeCycle
{
    public class SecureConnectLifeCycleService : ISecureConnectLifeCycleService
    {
        /// <summary>
        /// Replaced on every Start. Cancelling it aborts the activation wait in the startup task.
        /// </summary>
        private CancellationTokenSource _mainExecutionCancellationTokenSource;
        /// <summary>
        /// Replaced on every Start. The watchdog loop checks its token once a minute and exits when
        /// it is cancelled.
        /// </summary>
        private CancellationTokenSource _watchdogCancellationTokenSource;

        private readonly ILoggingService _logger;
        private readonly ISecureConnectStateManagementService _secureConnectStateManagementService;
        private readonly ISignalRConnectionService _cloudServiceCommunicationService;
        private readonly IApplicationConfigurationDataProvider _applicationConfigurationDataProvider;
        private readonly IApplicationContextDataManager _applicationContextDataManager;
        private readonly IScheduledTasksManager _scheduledTasksManager;

        public SecureConnectLifeCycleService(ILoggingService logger,
            ISecureConnectStateManagementService secureConnectStateManagementService,
            ISignalRConnectionService cloudServiceCommunicationService,
            IApplicationConfigurationDataProvider applicationConfigurationDataProvider,
            IApplicationContextDataManager applicationContextDataManager,
            IScheduledTasksManager scheduledTasksManager)
        {
            _logger = logger;
            _secureConnectStateManagementService = secureConnectStateManagementService;
            _cloudServiceCommunicationService = cloudServiceCommunicationService;
            _applicationConfigurationDataProvider = applicationConfigurationDataProvider;
            _applicationContextDataManager = applicationContextDataManager;
            _scheduledTasksManager = scheduledTasksManager;
        }

        public void Start()
        {
            // Runs first, so an autoupdater left by a previous update is removed once the service
            // starts again. A failed delete is ignored.
            TryToRemoveAutoupdater();
            _mainExecutionCancellationTokenSource = new CancellationTokenSource();
            _watchdogCancellationTokenSource = new CancellationTokenSource();

            _logger.Info(@"=====================================");
            _logger.Info("Starting Secure Connect (" + _applicationContextDataManager.GetSecureConnectVersion() + ")");
            _logger.Info("Web Service DNS: " + _applicationConfigurationDataProvider.GetWebServiceDns());
            // Only the last four characters of the key reach the log; for example, ABCD1234 is
            // logged as ****1234.
            _logger.Info("Activation code: " + MaskActivationKey(_applicationContextDataManager.GetSecureConnectActivationKey()));
            _logger.Info("=====================================" + Environment.NewLine);

            // Captured now, so this startup task keeps checking its own run's token even after a
            // restart replaces the field.
            var mainExecutionCancellationToken = _mainExecutionCancellationTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _scheduledTasksManager.StartLogSizeWatchingProcess();
                    StartInternalWatchdog();
                    EstablishConnectionWithWebService();
                    WaitUntilActivated(mainExecutionCancellationToken);
                    // Machine sync and pinging start only after WaitUntilActivated returns, so
                    // they never begin before the flag is first set active.
                    _scheduledTasksManager.StartMachinesSynchronizationTask();
                    _scheduledTasksManager.StartPingingTask();
                    _logger.Info("Secure Connect configuration completed");
                }
                catch (Exception e)
                {
                    _logger.Info("On start error:");
                    _logger.LogException(e);
                }
            },
            _mainExecutionCancellationTokenSource.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
        }

        public void Stop()
        {
            _logger.Info("Secure Connect service stopped");
            // Null-conditional because Stop can be called before Start has created the sources.
            _mainExecutionCancellationTokenSource?.Cancel();
            _watchdogCancellationTokenSource?.Cancel();
        }

        public void Shutdown()
        {
            _logger.Info("Secure Connect service shutdown");
        }

        public void Pause()
        {
            _logger.Info("Secure Connect service paused");
        }

        public void Continue()
        {
            _logger.Info("Secure Connect service continued");
        }

        public void OnPowerEvent(string powerEvent)
        {
            _logger.Info("Secure Connect service power changed to " + powerEvent);
        }

        public void OnSessionChanged(string sessionEvent)
        {
            _logger.Info("Secure Connect service session changed to " + sessionEvent);
        }

        private static string MaskActivationKey(string activationKey)
        {
            // A null or empty key is returned unchanged.
            if (string.IsNullOrEmpty(activationKey))
            {
                return activationKey;
            }

            // Keys of four characters or fewer are fully starred; for example, ab1 becomes ***.
            return activationKey.Length <= 4
                ? new string('*', activationKey.Length)
                : new string('*', activationKey.Length - 4) + activationKey.Substring(activationKey.Length - 4);
        }

        private void TryToRemoveAutoupdater()
        {
            if (File.Exists("C:\\Program Files\\FenleLio\\Secure Connect\\FenleLio.SecureConnect.Autoupdater.exe"))
            {
                try
                {
                    File.Delete("C:\\Program Files\\FenleLio\\Secure Connect\\FenleLio.SecureConnect.Autoupdater.exe");
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void StartInternalWatchdog()
        {
            var watchdogCancellationToken = _watchdogCancellationTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // The loop sleeps first, so the first check comes one minute after start.
                    // Cancellation is noticed only at these one-minute points.
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                    if (watchdogCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // A false flag after any minute, including before the first activation,
                    // triggers a restart.
                    if (!_secureConnectStateManagementService.SecureConnectIsActive())
                    {
                        _logger.Info("Restarting Secure Connect...");
                        // Stop cancels this watchdog's own token, and Start spawns a new watchdog.
                        // The break then ends this loop, so only one watchdog stays live.
                        Stop();
                        Start();
                        break;
                    }
                }
            },
            _watchdogCancellationTokenSource.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
        }

        private void WaitUntilActivated(CancellationToken cancellationToken)
        {
            while (true)
            {
                // Polls once per second. Cancellation throws OperationCanceledException, which the
                // startup task's catch logs.
                Thread.Sleep(TimeSpan.FromSeconds(1));
                cancellationToken.ThrowIfCancellationRequested();
                if (_secureConnectStateManagementService.SecureConnectIsActive())
                {
                    break;
                }
            }
        }

        private void EstablishConnectionWithWebService()
        {
            _logger.Info("Establishing connection with FenleLio environment...");
            string url = _applicationConfigurationDataProvider.GetWebServiceDns();

            // A connection failure is only logged, so startup goes on to the activation wait
            // either way.
            try
            {
                _cloudServiceCommunicationService.EstablishConnection(url);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}
