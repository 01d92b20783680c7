/*
 * Contract for opening a tunnel between a local RDP host and a relay, given the relay connection
 * credentials.
 */
namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface IRdpConnectionsManagementService
    {
        void EstablishRdpTunnel(string hybridConnectionId, string userId, string localAddress, string relayNamespace, string keyName, string key, string relayPublicAddress, string secureConnectId);
    }
}
