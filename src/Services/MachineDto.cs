/*
 * Data reported for one machine: its name, its address and its RDP port status.
 */
namespace FenleLio.SecureConnect.Services
{
    public class MachineDto
    {
        public string MachineName { get; set; }
        public string IpAddress { get; set; }
        public bool RdpPortIsOpen { get; set; }
    }
}
