/*
 * Base for request payloads; it holds only the command id that the subclasses share.
 */
using FenleLio.SecureConnect.Application.Common.Enums;

namespace FenleLio.SecureConnect.CloudService.CommandsProcessing
{
    public class RequestDto
    {

        public CommandId CommandId { get; set; }
    }
}
