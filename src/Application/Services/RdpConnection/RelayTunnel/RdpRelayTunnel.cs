using FenleLio.SecureConnect.Application.Common.Helpers;

namespace FenleLio.SecureConnect.Application.Services.RdpConnection.RelayTunnel
{
    /// <summary>
    /// Relays bytes both ways between the relay and the RDP host.
    /// </summary>
    public class RdpRelayTunnel : RelayTunnelBase
    {
        public void Open(IStreamWrapper relay, IStreamWrapper rdpHost)
        {
            Connect(relay, rdpHost);
            Connect(rdpHost, relay);
        }
    }
}
