/*
 * Pairs a stream with a hook for recording activity on it.
 */
using System.IO;

namespace FenleLio.SecureConnect.Application.Common.Helpers
{
    public interface IStreamWrapper
    {
        Stream Stream { get; }
        void CaptureActivityEvent();
    }
}
