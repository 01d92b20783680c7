/*
 * Starts three endless background loops: hourly machine reporting, a 30-second ping with loss
 * detection, and hourly log trimming. Each start method is guarded by a static flag, so repeated
 * calls add no second loop, even from a new instance after a service restart. StartScheduleTask
 * runs the action, logs any exception, waits for the interval and repeats. The loops are never
 * cancelled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;
using FenleLio.SecureConnect.SecureConnectState;

namespace FenleLio.SecureConnect.ScheduledTasks
{
    public class ScheduledTasksManager : IScheduledTasksManager
    {
        private readonly ILoggingService _logger;
        private readonly ISignalRConnectionService _cloudServiceCommunicationService;
        private readonly ISecureConnectStateManagementService _secureConnectStateManagementService;
        private readonly ISecureConnectMachinesProvider _machinesProvider;

        /// <summary>
        /// These flags are static, so each guard holds across every instance of the manager.
        /// </summary>
        private static bool MachinesSynchronizationTaskIsRunning;
        private static bool PingTaskIsRunning;
        private static bool LogSizeReducingTaskIsRunning;

        public ScheduledTasksManager(ILoggingService logger,
            ISignalRConnectionService cloudServiceCommunicationService,
            ISecureConnectStateManagementService secureConnectStateManagementService,
            ISecureConnectMachinesProvider machinesProvider)
        {
            _logger = logger;
            _cloudServiceCommunicationService = cloudServiceCommunicationService;
            _secureConnectStateManagementService = secureConnectStateManagementService;
            _machinesProvider = machinesProvider;
        }

        public void StartMachinesSynchronizationTask()
        {
            if (MachinesSynchronizationTaskIsRunning)
            {
                return;
            }

            StartScheduleTask(async () =>
                {
                    _logger.Info("Reporting machines...");
                    var machinesToReport = _machinesProvider.PrepareMachinesThatShouldBeReported();
                    await _cloudServiceCommunicationService.SubmitCommandToWebServiceAsync("UpdateMachines", machinesToReport);
                    _logger.Info($"{machinesToReport.Count()} machines reported.");
                },
                TimeSpan.FromHours(1));

            MachinesSynchronizationTaskIsRunning = true;
        }

        public void StartPingingTask()
        {
            if (PingTaskIsRunning)
            {
                return;
            }

            // Captured by the ping loop, so it persists between iterations. It counts consecutive
            // late pings.
            var countLostPing = 0;
            StartScheduleTask(async () =>
                {
                    await _cloudServiceCommunicationService.SubmitCommandToWebServiceAsync("Ping");
                    // One cycle is ping, a 30-second wait, the check, then the 30-second interval,
                    // so checks run about a minute apart.
                    await Task.Delay(TimeSpan.FromSeconds(30));
                    // A ping counts as lost when the last recorded ping time is more than 90
                    // seconds old at the check.
                    if (DateTime.UtcNow - _cloudServiceCommunicationService.GetDateTimeOfLastPing() > TimeSpan.FromSeconds(90))
                    {
                        countLostPing++;
                        _logger.Info("Connection with web service temporarily unavailable.");
                    }
                    else
                    {
                        countLostPing = 0;
                    }

                    // Fires only when the count is exactly three: losses 1, 2 and 3 set the
                    // service inactive once. Further losses push the count past three without
                    // repeating this, until a good ping resets the count to 0.
                    if (countLostPing == 3)
                    {
                        _logger.Info($"Connection with webservice interrupted. Last activity detected at: {_cloudServiceCommunicationService.GetDateTimeOfLastPing()} (UTC)");
                        // Clearing the shared flag lets the life-cycle watchdog restart the
                        // service.
                        _secureConnectStateManagementService.SetInactive();
                    }
                },
                TimeSpan.FromSeconds(30));

            PingTaskIsRunning = true;
        }

        public void StartLogSizeWatchingProcess()
        {
            if (LogSizeReducingTaskIsRunning)
            {
                return;
            }

            // The trimming action runs synchronously and returns a completed task.
            StartScheduleTask(() => { _logger.OptimizeLogFileSize(); return Task.CompletedTask; }, TimeSpan.FromHours(1));
            LogSizeReducingTaskIsRunning = true;
        }

        private void StartScheduleTask(Func<Task> action, TimeSpan interval)
        {
            // StartNew with an async lambda returns a Task<Task>, and the returned task is not
            // kept. LongRunning applies only until the first await; after that, the loop continues
            // on pool threads.
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        await action();
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(e);
                    }
                    // The delay follows every run, whether the run failed or not, so the interval
                    // is measured between runs rather than at a fixed rate.
                    await Task.Delay(interval);
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
