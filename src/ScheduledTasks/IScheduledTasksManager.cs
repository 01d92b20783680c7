/*
 * Contract for starting periodic tasks: machine synchronization, pinging and log size watching.
 */
namespace FenleLio.SecureConnect.ScheduledTasks
{
    public interface IScheduledTasksManager
    {
        void StartMachinesSynchronizationTask();
        void StartPingingTask();
        void StartLogSizeWatchingProcess();
    }
}
