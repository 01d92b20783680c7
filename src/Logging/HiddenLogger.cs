/*
 * Appends timestamped lines to an installation log file in a folder under the current user's
 * roaming application data. The folder is created on construction. Write errors are swallowed, so
 * these methods never throw to callers.
 */
using System;
using System.IO;

namespace FenleLio.SecureConnect.Logging
{
    public class HiddenLogger : IHiddenLogger
    {
        private const string FileName = "installation_log.txt";
        private const string FolderName = "FenleLio";

        private readonly string _fullLogPath;

        public HiddenLogger()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FolderName);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            _fullLogPath = Path.Combine(directory, FileName);
        }

        public void LogMessage(string message)
        {
            WriteToFile(message);
        }

        public void LogError(Exception exc)
        {
            var exceptionStackTrace = exc.StackTrace;
            var exceptionMessageTrace = string.Empty;
            // Walks the inner-exception chain from the outermost exception inward, writing one
            // message per line. Only the outermost exception's stack trace is written.
            while (exc != null)
            {
                exceptionMessageTrace += exc.Message + Environment.NewLine;
                exc = exc.InnerException;
            }
            WriteToFile(exceptionMessageTrace + "Stack trace:" + exceptionStackTrace);
        }

        private void WriteToFile(string message)
        {
            try
            {
                // The timestamp is UTC, formatted by DateTime.ToString with the current culture.
                File.AppendAllText(_fullLogPath, $"{DateTime.UtcNow} | {message}{Environment.NewLine}");
            }
            catch
            {
                // ignored
            }
        }
    }
}
