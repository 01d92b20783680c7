using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace FenleLio.SecureConnect.Tests
{
    /// <summary>
    /// The web service and relay stand-in of stubs/WebService, started on free loopback ports.
    /// </summary>
    public sealed class WebServiceStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public WebServiceStandIn(string activationCode, string builds = ".", string url = null)
        {
            Url = url ?? $"http://127.0.0.1:{FreePort()}";
            var relayPort = FreePort();
            RelayAddress = $"127.0.0.1:{relayPort}";

            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                // Trimming the trailing slash of BaseDirectory makes GetDirectoryName return the
                // parent rather than the same folder; only slashes are trimmed.
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"stubs/WebService/bin/Debug/net10.0/WebService.dll --urls {Url} --ActivationCode {activationCode} --RelayPort {relayPort} --Builds {Path.GetFullPath(builds)}")
                {
                    WorkingDirectory = root,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            // Output lines arrive on another thread while Output may be read, hence the lock; the
            // null at the end of the stream adds an empty line.
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
            // The host lifetime log is kept at Information level, so this line appears once
            // Kestrel is up; otherwise the constructor fails after 30 seconds.
            WaitForOutput("Now listening on");
        }

        public string Url { get; }
        public string RelayAddress { get; }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public void WaitForOutput(string text, int seconds = 30) => AgentProcess.WaitFor(() => Output, text, seconds);

        public void SendCommand(string command)
        {
            using (var client = new HttpClient())
            {
                // Blocks on the POST and throws on any status outside 2xx.
                client.PostAsync(Url + "/commands", new StringContent(command)).Result.EnsureSuccessStatusCode();
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. It is released at once, so another process
            // could take it before it is used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
