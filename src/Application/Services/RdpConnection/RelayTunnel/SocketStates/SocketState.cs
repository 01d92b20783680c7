using System;
using FenleLio.SecureConnect.Application.Common.Helpers;

namespace FenleLio.SecureConnect.Application.Services.RdpConnection.RelayTunnel.SocketStates
{
    /// <summary>
    /// One direction of a tunnel: the stream read from, the stream written to and the buffer between.
    /// Disposing it closes both streams, which ends the other direction too.
    /// </summary>
    public class SocketState : IDisposable
    {
        public SocketState(IStreamWrapper source, IStreamWrapper destination)
        {
            SourceStream = source;
            DestinationStream = destination;
        }

        public byte[] Buffer { get; } = new byte[8192];
        public IStreamWrapper SourceStream { get; }
        public IStreamWrapper DestinationStream { get; }

        public void Dispose()
        {
            SourceStream.Stream.Close();
            DestinationStream.Stream.Close();
        }
    }
}
