/*
 * Reads the command id out of a JSON command string by deserializing it into RequestDto.
 */
using Newtonsoft.Json;
using FenleLio.SecureConnect.Application.Common.Enums;
using FenleLio.SecureConnect.CloudService.CommandsProcessing;

namespace FenleLio.SecureConnect.Application.Common.Helpers
{
    public static class CommandHelper
    {
        public static CommandId GetCommandId(string command)
        {
            // Malformed JSON throws from Json.NET, and JSON that deserializes to null makes the
            // property access throw.
            return JsonConvert.DeserializeObject<RequestDto>(command).CommandId;
        }
    }
}
