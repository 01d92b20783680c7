/*
 * Carries the fields of an RDP request: the requesting user, the target machine, the relay
 * connection with its key name and key, and remote app details. It inherits the command id from
 * RequestDto.
 */
namespace FenleLio.SecureConnect.CloudService.CommandsProcessing.Rdp
{
    public class RdpRequestDto : RequestDto
    {
        public string UserId { get; set; }
        public string MachineId { get; set; }
        public string HybridConnectionId { get; set; }
        public string RelayNameSpace { get; set; }
        public string KeyName { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// When true, RdpRequestProcessingService.Process rejects the request with
        /// NotSupportedException.
        /// </summary>
        public bool RemoteControl { get; set; }
        public bool ToAgent { get; set; }
        public string RemoteAppName { get; set; }
        public string RemoteAppFullPath { get; set; }
        public string FenleLioRelayPublicAddress { get; set; }
    }
}
