/*
 * Wraps NLog. Info and Error submit to the current class logger and, when there is no entry
 * assembly, also copy each line to the hidden install log. LogException writes two error lines for
 * each exception in the inner chain: the message and a truncated stack trace, both with password
 * JSON values masked. OptimizeLogFileSize takes the file path from the NLog target named logfile
 * and, above 20 MB, drops the older half of its lines while logging is disabled.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenleLio.SecureConnect.Services;

namespace FenleLio.SecureConnect.Logging
{
    public class LoggingService : ILoggingService
    {
        private readonly string _logFileName;
        private readonly bool _isInstallLogAvailable;
        private readonly IHiddenLogger _installLogger;

        public LoggingService(IHiddenLogger installLogger)
        {
            _installLogger = installLogger;
            // The install-log copy is enabled only when Assembly.GetEntryAssembly returns null,
            // which happens when the process was not started from a managed executable.
            _isInstallLogAvailable = Assembly.GetEntryAssembly() == null;

            var logFile = LogManager.Configuration?.FindTargetByName<FileTarget>("logfile");
            // Only a fixed-text layout yields a path. A layout with renderers leaves the name
            // null, File.Exists then returns false, and the size methods treat the file as absent.
            _logFileName = (logFile?.FileName as SimpleLayout)?.FixedText;
        }

        public string LogFilePath => _logFileName;

        public void Info(string message)
        {
            Submit(message, LogLevel.Info);
        }

        public void Error(string message)
        {
            Submit(message, LogLevel.Error);
        }

        public void LogException(Exception exc)
        {
            if (!LogManager.IsLoggingEnabled())
            {
                return;
            }

            var currentException = exc;
            // A stack trace longer than 750 characters is cut to 750 and followed by "...".
            const int exceptionStackTraceLength = 750;
            while (currentException != null)
            {
                var exceptionMessage = currentException.Message ?? string.Empty;
                var exceptionStackTrace = currentException.StackTrace ?? string.Empty;
                if (exceptionStackTrace.Length > exceptionStackTraceLength)
                {
                    exceptionStackTrace = exceptionStackTrace.Substring(0, exceptionStackTraceLength) + "...";
                }
                Submit(SensitiveDataMaskingService.MaskPasswordPropertyInJson(exceptionMessage), LogLevel.Error);
                Submit(SensitiveDataMaskingService.MaskPasswordPropertyInJson(exceptionStackTrace), LogLevel.Error);
                currentException = currentException.InnerException;
            }
        }

        public void OptimizeLogFileSize()
        {
            // Sizes are counted in whole megabytes, so a 20.9 MB file counts as 20 and is left
            // alone. At 21 MB or more, the file is shrunk.
            if (GetLogFileSizeInMb() > 20)
            {
                ShrinkHalfLogFile();
            }
        }

        private void Submit(string message, LogLevel type)
        {
            if (!LogManager.IsLoggingEnabled())
            {
                return;
            }
            if (type == LogLevel.Info)
            {
                LogManager.GetCurrentClassLogger().Info(message);
            }
            if (type == LogLevel.Error)
            {
                LogManager.GetCurrentClassLogger().Error(message);
            }
            if (_isInstallLogAvailable)
            {
                _installLogger.LogMessage($"{type} | {message}");
            }
        }

        private void ShrinkHalfLogFile()
        {
            if (!File.Exists(_logFileName))
            {
                return;
            }

            // NLog is disabled for the rewrite and re-enabled when the using block ends.
            using (LogManager.DisableLogging())
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));

                var lines = File.ReadAllLines(_logFileName);
                // Keeps the newer half of the lines. With 1001 lines, 500 are skipped and 501 are
                // kept.
                File.WriteAllLines(_logFileName, lines.Skip(lines.Length / 2));
            }

            // Logged after logging is re-enabled, so this note is written to the shrunk file.
            Info("Log file intentionally purged to reduce storage space utilized");
        }

        private int GetLogFileSizeInMb()
        {
            if (!File.Exists(_logFileName))
            {
                return 0;
            }

            var bytes = new FileInfo(_logFileName).Length;
            return (int)(bytes / 1024 / 1024);
        }
    }
}
