/*
 * Contract for handling an update command asynchronously, with no input.
 */
using System.Threading.Tasks;

namespace FenleLio.SecureConnect.CloudService.CommandsProcessing.Update
{
    public interface IUpdateRequestProcessingService
    {
        Task ProcessAsync();
    }
}
