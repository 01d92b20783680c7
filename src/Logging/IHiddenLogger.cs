/*
 * Contract for logging plain messages and exceptions.
 */
using System;

namespace FenleLio.SecureConnect.Logging
{
    public interface IHiddenLogger
    {
        void LogMessage(string message);
        void LogError(Exception exc);
    }
}
