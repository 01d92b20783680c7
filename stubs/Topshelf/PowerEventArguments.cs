// Stand-in for Topshelf's power event arguments.
using System.ServiceProcess;

namespace Topshelf
{
    public class PowerEventArguments
    {
        public PowerEventArguments(PowerBroadcastStatus eventCode)
        {
            EventCode = eventCode;
        }

        public PowerBroadcastStatus EventCode { get; }
    }
}
