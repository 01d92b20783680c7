/*
 * Connects by TCP to the RDP port of a local address and to a relay, then sends the relay one JSON
 * line. After that, it hands both streams to RdpRelayTunnel, which joins them.
 */
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using FenleLio.SecureConnect.Application.Common.Helpers;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Application.Services.RdpConnection.RelayTunnel;

namespace FenleLio.SecureConnect.Application.Services.RdpConnection
{
    public class RdpConnectionsManagementService : IRdpConnectionsManagementService
    {
        private const int RdpPort = 3389;

        public void EstablishRdpTunnel(string hybridConnectionId, string userId, string localAddress, string relayNamespace, string keyName, string key, string relayPublicAddress, string secureConnectId)
        {
            // The RDP host is contacted first, so an unreachable host throws before any relay
            // connection exists.
            var rdpHost = new TcpClient(localAddress, RdpPort);

            var relayAddress = relayPublicAddress.Split(':');
            // relayPublicAddress must be host:port; for example, relay:443 gives host relay and
            // port 443. A missing port throws on index 1.
            var relay = new TcpClient(relayAddress[0], int.Parse(relayAddress[1]));

            // The opening line tells the relay which hybrid connection this tunnel serves.
            var opening = JsonConvert.SerializeObject(new
            {
                HybridConnectionId = hybridConnectionId,
                SecureConnectId = secureConnectId,
                UserId = userId,
                RelayNameSpace = relayNamespace,
                KeyName = keyName,
                Key = key
            }) + "\n";
            var openingBytes = Encoding.UTF8.GetBytes(opening);
            relay.GetStream().Write(openingBytes, 0, openingBytes.Length);

            // The tunnel starts only after the opening line is written, so the relay receives that
            // line before any RDP bytes.
            new RdpRelayTunnel().Open(new StreamWrapper(relay.GetStream()), new StreamWrapper(rdpHost.GetStream()));
        }
    }
}
