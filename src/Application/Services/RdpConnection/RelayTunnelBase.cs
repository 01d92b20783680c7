/*
 * Pumps bytes one way from a source stream to a destination through an asynchronous read loop.
 * Connect keeps the source for GetBaseStream, pairs both streams in a SocketState that holds one
 * buffer, and starts the first read. Each completion forwards the bytes and re-arms the read with
 * the same state, until a zero-byte read (end of stream) or any exception disposes the state.
 */
using System;
using FenleLio.SecureConnect.Application.Common.Helpers;
using FenleLio.SecureConnect.Application.Services.RdpConnection.RelayTunnel.SocketStates;

namespace FenleLio.SecureConnect.Application.Services.RdpConnection
{
    public abstract class RelayTunnelBase
    {
        private IStreamWrapper _baseStream;

        protected IStreamWrapper GetBaseStream()
        {
            return _baseStream;
        }

        protected void Connect (IStreamWrapper source, IStreamWrapper destination)
        {
            _baseStream = source;

            SocketState state = new SocketState(_baseStream,destination);

            _baseStream.Stream.BeginRead(state.Buffer, 0, state.Buffer.Length, OnDataReceive, state);
        }

        protected void OnDataReceive (IAsyncResult result)
        {
            SocketState state = (SocketState)result.AsyncState;

            try
            {
                int bytesRead = state.SourceStream.Stream.EndRead(result);
                if (bytesRead != 0)
                {
                    state.SourceStream.CaptureActivityEvent();
                    state.DestinationStream.CaptureActivityEvent();

                    state.DestinationStream.Stream.Write(state.Buffer, 0, bytesRead);
                    // Reading again only after the synchronous write returns keeps the single
                    // buffer from being overwritten while it is still in use.
                    state.SourceStream.Stream.BeginRead(state.Buffer, 0, state.Buffer.Length, OnDataReceive, state);
                }
                else
                {
                    state.Dispose();
                }
            }
            catch (Exception)
            {
                state.Dispose();
            }
        }
    }
}
