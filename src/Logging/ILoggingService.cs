/*
 * Contract for writing info, error and exception entries to a log file at a known path, and for
 * optimizing that file's size.
 */
using System;

namespace FenleLio.SecureConnect.Logging
{
    public interface ILoggingService
    {
        string LogFilePath { get; }
        void Info(string message);
        void Error(string message);
        void LogException(Exception exc);
        void OptimizeLogFileSize();
    }
}
