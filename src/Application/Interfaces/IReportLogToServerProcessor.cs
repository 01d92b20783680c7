/*
 * Contract for handling the command that reports logs to the server.
 */
using System.Threading.Tasks;

namespace FenleLio.SecureConnect.Application.Interfaces
{
    public interface IReportLogToServerProcessor
    {
        Task ProcessCommandAsync();
    }
}
