/*
 * Contract for handling an incoming RDP request DTO.
 */
namespace FenleLio.SecureConnect.CloudService.CommandsProcessing.Rdp
{
    public interface IRdpRequestProcessingService
    {
        void Process(RdpRequestDto request);
    }
}
