/*
 * Contract for the SignalR link to the web service: connect, send commands with an optional
 * payload, and read the last ping time.
 */
using System;
using System.Threading.Tasks;

namespace FenleLio.SecureConnect.Application.Services.Interfaces
{
    public interface ISignalRConnectionService
    {
        void EstablishConnection(string webServiceDns);
        Task SubmitCommandToWebServiceAsync(string command, object payload = null);
        DateTime GetDateTimeOfLastPing();
    }
}
