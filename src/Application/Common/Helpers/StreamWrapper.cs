/*
 * Wraps a stream and records the UTC time of its most recent activity.
 */
using System;
using System.IO;

namespace FenleLio.SecureConnect.Application.Common.Helpers
{
    public class StreamWrapper : IStreamWrapper
    {
        public StreamWrapper(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        /// <summary>
        /// Starts at construction time, so a wrapper with no recorded activity reports its creation
        /// time.
        /// </summary>
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        public void CaptureActivityEvent()
        {
            LastActivity = DateTime.UtcNow;
        }
    }
}
