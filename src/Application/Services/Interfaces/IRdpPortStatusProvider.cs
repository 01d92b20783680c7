/*
 * Contract for checking whether the RDP port is open at a given address.
 */
namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface IRdpPortStatusProvider
    {
        bool RdpPortIsOpen(string ipAddress);
    }
}
