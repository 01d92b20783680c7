/*
 * Checks whether TCP port 3389, the standard RDP port, accepts a connection at the given IP
 * address, allowing the attempt 500 milliseconds. Any failure is logged and reported as false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;

namespace FenleLio.SecureConnect.Services
{
    public class RdpPortStatusProvider : IRdpPortStatusProvider
    {
        private readonly ILoggingService _logger;
        public RdpPortStatusProvider(ILoggingService logger)
        {
            _logger = logger;
        }

        public bool RdpPortIsOpen(string ipAddress)
        {
            var result = false;

            // A null or empty address returns false without attempting a connection.
            if (string.IsNullOrEmpty(ipAddress))
            {
                _logger.Error("Unable to determine RDP status; Parameter ipAddress is empty.");
                return result;
            }

            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    // Wait returns false on timeout. A refused connection faults the task, so Wait
                    // throws AggregateException, which the general handler logs. A malformed
                    // address makes IPAddress.Parse throw FormatException, which is logged the
                    // same way.
                    result = tcpClient.ConnectAsync(IPAddress.Parse(ipAddress), 3389).Wait(millisecondsTimeout: 500);
                    _logger.Info($"RDP connection for {ipAddress} {(result ? "available" : "not available")}");
                }
                catch (SocketException e)
                {
                    _logger.Error(string.Format("Unable to determine RDP status. Socket Exception. Code:{0}{1}; Message:{2}", e.SocketErrorCode, Environment.NewLine, e.Message));
                }
                catch (Exception e)
                {
                    _logger.Error("Unable to determine RDP status:");
                    _logger.LogException(e);
                }
                finally
                {
                    tcpClient.Close();
                }
            }
            return result;
        }
    }
}
