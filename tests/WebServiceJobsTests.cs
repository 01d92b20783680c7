using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace FenleLio.SecureConnect.Tests
{
    public class WebServiceJobsTests
    {
        private const string ActivationCode = "ABCD-1234-WXYZ";

        [Fact]
        public void GrantedAgentReportsThisComputerAndPings()
        {
            // Listening before the agent starts makes the machine report show rdpPortIsOpen true.
            var rdpHost = new TcpListener(IPAddress.Loopback, 3389);
            rdpHost.Start();
            try
            {
                using (var webService = new WebServiceStandIn(ActivationCode))
                using (var agent = new AgentProcess(webService.Url, ActivationCode))
                {
                    agent.WaitForLog("Web service access granted.");
                    agent.WaitForLog("Secure Connect configuration completed");
                    // The doubled braces are escapes in the interpolated string; the expected JSON
                    // is one machine with loopback address and an open RDP port.
                    webService.WaitForOutput($"UpdateMachines: [{{\"machineName\":\"{Environment.MachineName}\",\"ipAddress\":\"127.0.0.1\",\"rdpPortIsOpen\":true}}]");
                    webService.WaitForOutput("Ping from");
                }
            }
            finally
            {
                rdpHost.Stop();
            }
        }

        [Fact]
        public void DeniedAgentLogsTheReasonAndIsRestartedByTheWatchdog()
        {
            using (var webService = new WebServiceStandIn(ActivationCode))
            using (var agent = new AgentProcess(webService.Url, "WXYZ-4321-ABCD"))
            {
                agent.WaitForLog("Web service access denied. Reason: The activation code is not valid.");
                // The restart takes up to 90 seconds, longer than the default wait.
                agent.WaitForLog("Restarting Secure Connect...", 90);
                // Only the log after the first restart line is searched, so a match proves that a
                // second denial followed the restart.
                AgentProcess.WaitFor(() => agent.Log.Substring(agent.Log.IndexOf("Restarting Secure Connect...")), "Web service access denied.", 30);
                Assert.DoesNotContain("Secure Connect configuration completed", agent.Log);
                // Replacing the denied connection is no disruption, and nothing tries to restart it.
                Assert.DoesNotContain("Web service connection to FenleLio disrupted", agent.Log);
            }
        }

        [Fact]
        public void AgentStartedBeforeTheWebServiceIsConfiguredOnceAfterTheWatchdogRestart()
        {
            var url = $"http://127.0.0.1:{WebServiceStandIn.FreePort()}";
            using (var agent = new AgentProcess(url, ActivationCode))
            {
                agent.WaitForLog("| Error |");
                using (new WebServiceStandIn(ActivationCode, url: url))
                {
                    agent.WaitForLog("Secure Connect configuration completed", 90);
                    // The pause gives a second configuration time to appear; exactly one match
                    // means the restart configured the agent only once.
                    Thread.Sleep(3000);
                    Assert.Single(Regex.Matches(agent.Log, "Secure Connect configuration completed"));
                }
            }
        }

        [Fact]
        public void RdpCommandTunnelsAViewerToTheRdpHostBothWays()
        {
            var rdpHost = new TcpListener(IPAddress.Loopback, 3389);
            try
            {
                using (var webService = new WebServiceStandIn(ActivationCode))
                using (var agent = new AgentProcess(webService.Url, ActivationCode))
                {
                    // The RDP host starts after the machine report, so its port check is not taken for the tunnel.
                    agent.WaitForLog("machines reported.");
                    rdpHost.Start();
                    // Remote control requests are rejected, and a numeric CommandId is only
                    // logged, before the real tunnel command goes out.
                    webService.SendCommand("{\"CommandId\":\"EstablishRdpConnection\",\"RemoteControl\":true}");
                    agent.WaitForLog("Remote control requests are not supported.");
                    webService.SendCommand("{\"CommandId\":99}");
                    agent.WaitForLog("Incoming command: 99");

                    var relay = webService.RelayAddress.Split(':');
                    using (var viewer = new TcpClient(relay[0], int.Parse(relay[1])))
                    {
                        // A 30-second timeout makes a missing reply fail the test instead of
                        // hanging it.
                        viewer.ReceiveTimeout = 30000;
                        var toViewer = new StreamWriter(viewer.GetStream()) { AutoFlush = true };
                        var fromViewer = new StreamReader(viewer.GetStream());
                        // The relay parks whichever opening line arrives first under its id and
                        // joins the second one, so the viewer may connect before the agent's
                        // tunnel does.
                        toViewer.WriteLine("hc-1");
                        webService.SendCommand("{\"CommandId\":\"EstablishRdpConnection\",\"HybridConnectionId\":\"hc-1\",\"UserId\":\"user-1\",\"FenleLioRelayPublicAddress\":\"" + webService.RelayAddress + "\"}");

                        // The agent reaches the RDP host only after the command, so the accept is
                        // awaited with a 30-second limit.
                        var accepting = rdpHost.AcceptTcpClientAsync();
                        Assert.True(accepting.Wait(TimeSpan.FromSeconds(30)));
                        using (var rdpSession = accepting.Result)
                        {
                            rdpSession.ReceiveTimeout = 30000;
                            var toRdp = new StreamWriter(rdpSession.GetStream()) { AutoFlush = true };
                            var fromRdp = new StreamReader(rdpSession.GetStream());
                            toViewer.WriteLine("from viewer");
                            Assert.Equal("from viewer", fromRdp.ReadLine());
                            toRdp.WriteLine("from rdp host");
                            Assert.Equal("from rdp host", fromViewer.ReadLine());

                            // The viewer leaving closes the tunnel through to the RDP host.
                            viewer.Close();
                            // Null means that the RDP side reached the end of the stream after the
                            // viewer closed.
                            Assert.Null(fromRdp.ReadLine());
                        }
                    }
                }
            }
            finally
            {
                rdpHost.Stop();
            }
        }

        [Fact]
        public void UpdateNeedsNetFramework472AndDownloadsTheAutoupdater()
        {
            // With this key deleted from the 32-bit registry view, no .NET Framework release is
            // found.
            const string netFrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            var builds = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var version = AssemblyName.GetAssemblyName("FenleLio.SecureConnect.exe").Version;
            Directory.CreateDirectory(Path.Combine(builds, version.ToString()));
            File.WriteAllText(Path.Combine(builds, version.ToString(), "FenleLio.SecureConnect.Autoupdater.exe"), "autoupdater build");

            using (var registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // The current Release value is saved so that the finally block can put it back.
                var release = registry.OpenSubKey(netFrameworkKey)?.GetValue("Release");
                registry.DeleteSubKeyTree(netFrameworkKey, false);
                try
                {
                    using (var webService = new WebServiceStandIn(ActivationCode, builds))
                    using (var agent = new AgentProcess(webService.Url, ActivationCode))
                    {
                        agent.WaitForLog("Secure Connect configuration completed");
                        webService.SendCommand("{\"CommandId\":\"PerformUpdate\"}");
                        agent.WaitForLog(".NET Framework version 4.7.2 is required but not detected on the machine");

                        using (var key = registry.CreateSubKey(netFrameworkKey))
                        {
                            // 461808 is the Release value of .NET Framework 4.7.2.
                            key.SetValue("Release", 461808);
                        }
                        webService.SendCommand("{\"CommandId\":\"PerformUpdate\"}");
                        // Path.Combine keeps only the second path where it is rooted, as on
                        // Windows. Under Unix a backslash path starting with C: is not rooted, so
                        // it names one file inside the agent folder.
                        var autoupdater = Path.Combine(agent.Folder, @"C:\Program Files\FenleLio\Secure Connect\FenleLio.SecureConnect.Autoupdater.exe");
                        // Matching the served file's text proves that the autoupdater was
                        // downloaded from the builds folder.
                        AgentProcess.WaitFor(() => File.Exists(autoupdater) ? File.ReadAllText(autoupdater) : string.Empty, "autoupdater build", 30);
                    }
                }
                finally
                {
                    // Runs even if the test fails, so the machine keeps its own .NET Framework
                    // entry.
                    registry.DeleteSubKeyTree(netFrameworkKey, false);
                    if (release != null)
                    {
                        using (var key = registry.CreateSubKey(netFrameworkKey))
                        {
                            key.SetValue("Release", release);
                        }
                    }
                    Directory.Delete(builds, true);
                }
            }
        }

        [Fact]
        public void LogReportSendsTheLogFileToTheWebService()
        {
            using (var webService = new WebServiceStandIn(ActivationCode))
            using (var agent = new AgentProcess(webService.Url, ActivationCode))
            {
                agent.WaitForLog("Secure Connect configuration completed");
                webService.SendCommand("{\"CommandId\":\"ReportLogToServer\"}");
                webService.WaitForOutput("Log of agent-1:");
                // The uploaded log shows the activation code masked as well.
                webService.WaitForOutput("Activation code: **********WXYZ");
            }
        }
    }
}
