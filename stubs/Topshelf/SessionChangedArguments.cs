// Stand-in for Topshelf's session change arguments.
using System.ServiceProcess;

namespace Topshelf
{
    public class SessionChangedArguments
    {
        public SessionChangedArguments(SessionChangeReason reasonCode)
        {
            ReasonCode = reasonCode;
        }

        /// <summary>
        /// Unlike Topshelf's, these arguments carry no SessionId.
        /// </summary>
        public SessionChangeReason ReasonCode { get; }
    }
}
