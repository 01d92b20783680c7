/*
 * Turns an RDP request into a tunnel. Process rejects remote-control requests, logs the hybrid
 * connection id, then passes the relay details to the connections management service together with
 * the id read from the application context.
 */
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;
using System;

namespace FenleLio.SecureConnect.CloudService.CommandsProcessing.Rdp
{
    public class RdpRequestProcessingService : IRdpRequestProcessingService
    {
        private readonly ILoggingService _logger;
        private readonly IRdpConnectionsManagementService _rdpConnectionsManagementService;
        private readonly IApplicationContextDataManager _applicationContextDataProvider;

        public RdpRequestProcessingService(ILoggingService logger, IRdpConnectionsManagementService rdpConnectionsManagementService, IApplicationContextDataManager applicationContextDataProvider)
        {
            _logger = logger;
            _rdpConnectionsManagementService = rdpConnectionsManagementService;
            _applicationContextDataProvider = applicationContextDataProvider;
        }

        public void Process(RdpRequestDto request)
        {
            if (request.RemoteControl)
            {
                // This check runs before the log line and the tunnel call, so a rejected request
                // is neither logged nor opens anything.
                throw new NotSupportedException("Remote control requests are not supported.");
            }
            _logger.Info("Request to establish RDP Session. Connection Id: " + request.HybridConnectionId);
            // The target host is always the loopback address, so the tunnel ends on this machine.
            // MachineId, ToAgent and the remote app fields are not passed on.
            _rdpConnectionsManagementService.EstablishRdpTunnel(request.HybridConnectionId, request.UserId, "127.0.0.1", request.RelayNameSpace, request.KeyName, request.Key, request.FenleLioRelayPublicAddress, _applicationContextDataProvider.GetSecureConnectId());
        }
    }
}
