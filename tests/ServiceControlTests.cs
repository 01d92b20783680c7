using Xunit;

namespace FenleLio.SecureConnect.Tests
{
    public class ServiceControlTests
    {
        // Nothing listens on this port, so the agent's attempt to reach the web service fails at once.
        private const string UnreachableWebService = "http://127.0.0.1:1";

        [Fact]
        public void StartLogsTheBannerWithTheActivationCodeMaskedAndStopEndsTheService()
        {
            using (var agent = new AgentProcess(UnreachableWebService, "ABCD-1234-WXYZ"))
            {
                // The 14-character code shows as 10 stars and its last 4 characters.
                agent.WaitForLog("Activation code: **********WXYZ");
                // The expected text ends at the version parameter's equals sign, so any version
                // value passes.
                agent.WaitForLog($"Connecting to: {UnreachableWebService}/secureconnecthub?secureConnectId=agent-1&secureConnectVersion=");
                agent.Send("stop");
                agent.WaitForLog("Secure Connect service stopped");
                Assert.DoesNotContain("ABCD-1234", agent.Log);
            }
        }

        [Fact]
        public void HostControlsReachTheLifeCycleService()
        {
            using (var agent = new AgentProcess(UnreachableWebService, "ABCD-1234-WXYZ"))
            {
                foreach (var control in new[] { "pause", "continue", "power ResumeSuspend", "session SessionLogon", "shutdown" })
                {
                    agent.Send(control);
                }
                agent.WaitForLog("Secure Connect service paused");
                agent.WaitForLog("Secure Connect service continued");
                agent.WaitForLog("Secure Connect service power changed to ResumeSuspend");
                agent.WaitForLog("Secure Connect service session changed to SessionLogon");
                agent.WaitForLog("Secure Connect service shutdown");
            }
        }
    }
}
