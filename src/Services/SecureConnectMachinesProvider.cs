/*
 * Builds the machine report, which always holds a single entry for the local machine at the
 * loopback address, with its RDP status checked through the injected provider.
 */
using System;
using System.Collections.Generic;
using FenleLio.SecureConnect.Application.Services.Interfaces;

namespace FenleLio.SecureConnect.Services
{
    public class SecureConnectMachinesProvider : ISecureConnectMachinesProvider
    {
        // The address the RDP tunnel connects to.
        private const string RdpHostAddress = "127.0.0.1";

        private readonly IRdpPortStatusProvider _rdpPortStatusProvider;

        public SecureConnectMachinesProvider(IRdpPortStatusProvider rdpPortStatusProvider)
        {
            _rdpPortStatusProvider = rdpPortStatusProvider;
        }

        public IList<MachineDto> PrepareMachinesThatShouldBeReported()
        {
            return new List<MachineDto>
            {
                new MachineDto
                {
                    MachineName = Environment.MachineName,
                    IpAddress = RdpHostAddress,
                    RdpPortIsOpen = _rdpPortStatusProvider.RdpPortIsOpen(RdpHostAddress)
                }
            };
        }
    }
}
