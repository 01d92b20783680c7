using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace FenleLio.SecureConnect.Tests
{
    /// <summary>
    /// The agent started under Mono as the README starts it, from a copy of its build with its own settings.
    /// </summary>
    public sealed class AgentProcess : IDisposable
    {
        private readonly Process _process;

        public AgentProcess(string webServiceDns, string activationCode)
        {
            // A fresh GUID folder gives every instance its own config and log file, so one run's
            // log can't leak into the next test's asserts.
            Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            var config = Path.Combine(Folder, "FenleLio.SecureConnect.exe.config");
            // Both replacements match exact text; if the shipped config holds other text, the copy
            // keeps its old values and no error is raised. With ABCD-1234-WXYZ the setting becomes
            // key="ActivationCode" value="ABCD-1234-WXYZ".
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("http://localhost:5080", webServiceDns)
                .Replace("key=\"ActivationCode\" value=\"\"", $"key=\"ActivationCode\" value=\"{activationCode}\""));

            // Standard input is redirected so that Send can feed controls, which needs
            // UseShellExecute off; standard output is left alone, so tests read the log file
            // instead.
            _process = Process.Start(new ProcessStartInfo("mono", "FenleLio.SecureConnect.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true
            });
        }

        public string Folder { get; }

        public string Log
        {
            get
            {
                var path = Path.Combine(Folder, "SecureConnect.log");
                if (!File.Exists(path))
                {
                    return string.Empty;
                }
                // FileShare.ReadWrite lets this read go ahead while the agent still holds the log
                // open for writing.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public void Send(string control) => _process.StandardInput.WriteLine(control);

        public void WaitForLog(string text, int seconds = 30) => WaitFor(() => Log, text, seconds);

        public static void WaitFor(Func<string> read, string text, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // Polls every 200 ms until the text shows up or the deadline passes, so 30 seconds
            // gives about 150 reads.
            while (!read().Contains(text) && DateTime.UtcNow < until)
            {
                Thread.Sleep(200);
            }
            // One last read after the loop, so a timeout fails through Assert.Contains with the
            // text that was read.
            Assert.Contains(text, read());
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // The agent may already have exited, for example after a stop control, so Kill
                // runs only while it is alive.
                _process.Kill();
            }
            // Waiting for the exit releases the agent's files before the folder is deleted.
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
