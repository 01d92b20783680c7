/*
 * Contract for building the list of machines, with their RDP status, to report to the server.
 */
using System.Collections.Generic;
using FenleLio.SecureConnect.Services;

namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface ISecureConnectMachinesProvider
    {
        IList<MachineDto> PrepareMachinesThatShouldBeReported();
    }
}
