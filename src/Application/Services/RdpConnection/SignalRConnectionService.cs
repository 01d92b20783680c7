/*
 * Keeps one process-wide SignalR hub connection to the web service and dispatches what the service
 * pushes. EstablishConnection drops any previous connection, builds a new one with the identity
 * values in the query string, registers the command, access and ping handlers, then blocks until
 * it starts; a failure marks the state inactive. Incoming commands are routed by id to the RDP,
 * update or log-report processors, while grant and deny messages switch the active state and pings
 * update a timestamp callers can read. The connection and that timestamp are static, so every
 * instance shares them.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FenleLio.SecureConnect.Application.Common.Enums;
using FenleLio.SecureConnect.Application.Common.Helpers;
using FenleLio.SecureConnect.Application.Interfaces;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.CloudService.CommandsProcessing.Rdp;
using FenleLio.SecureConnect.CloudService.CommandsProcessing.Update;
using FenleLio.SecureConnect.Logging;
using FenleLio.SecureConnect.SecureConnectState;

namespace FenleLio.SecureConnect.Application.Services.RdpConnection
{
    public class SignalRConnectionService : ISignalRConnectionService
    {
        /// <summary>
        /// Shared across all instances: EstablishConnection replaces it, and
        /// SubmitCommandToWebServiceAsync sends on whatever it holds at that moment; it is null
        /// until EstablishConnection has built one.
        /// </summary>
        private static HubConnection _hubConnection;
        private static DateTime _lastPingReceived;

        private readonly ILoggingService _logger;
        private readonly ISecureConnectStateManagementService _secureConnectStateManagementService;
        private readonly IApplicationContextDataManager _applicationContextDataManager;
        private readonly IRdpRequestProcessingService _rdpRequestProcessingService;
        private readonly IUpdateRequestProcessingService _updateRequestProcessingService;
        private readonly IReportLogToServerProcessor _reportLogToServerProcessor;

        public SignalRConnectionService(
            ILoggingService logger, 
            ISecureConnectStateManagementService secureConnectStateManagementService,
            IApplicationContextDataManager applicationContextDataManager, 
            IRdpRequestProcessingService rdpRequestProcessingService,
            IUpdateRequestProcessingService updateRequestProcessingService,
            IReportLogToServerProcessor reportLogToServerProcessor)
        {
            _logger = logger;
            _secureConnectStateManagementService = secureConnectStateManagementService;
            _applicationContextDataManager = applicationContextDataManager;
            _rdpRequestProcessingService = rdpRequestProcessingService;
            _updateRequestProcessingService = updateRequestProcessingService;
            _reportLogToServerProcessor = reportLogToServerProcessor;
        }

        public void EstablishConnection(string webServiceDns)
        {
            try
            {
                string secureConnectId = _applicationContextDataManager.GetSecureConnectId();
                string activationKey = _applicationContextDataManager.GetSecureConnectActivationKey();
                string secureConnectVersion = _applicationContextDataManager.GetSecureConnectVersion();

                // The activation key goes only into the connection URL; the URL logged on the next
                // line leaves it out.
                var webServiceUrl = $"{webServiceDns}/secureconnecthub?secureConnectId={secureConnectId}&activationCode={activationKey}&secureConnectVersion={secureConnectVersion}";
                _logger.Info($"Connecting to: {webServiceDns}/secureconnecthub?secureConnectId={secureConnectId}&secureConnectVersion={secureConnectVersion}");

                // Delays for the built-in automatic reconnect: six attempts, the first immediately
                // and then after 5, 10, 15, 15 and 20 seconds. Once they are used up the client
                // raises Closed, and WebServiceConnection_Closed takes over with its own unlimited
                // retry.
                TimeSpan[] retryIntervals = new TimeSpan[] { 
                    TimeSpan.Zero, 
                    TimeSpan.FromSeconds(5), 
                    TimeSpan.FromSeconds(10), 
                    TimeSpan.FromSeconds(15), 
                    TimeSpan.FromSeconds(15), 
                    TimeSpan.FromSeconds(20) 
                };

                // Must run before the field is overwritten, or the old connection would keep
                // running alongside the new one with nothing left to stop it.
                TryDropExistingConnection();

                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(webServiceUrl)
                    .AddNewtonsoftJsonProtocol()
                    .WithAutomaticReconnect(retryIntervals)
                    .Build();

                // The handler awaits ExecuteCommand, which catches and logs its own errors, so a
                // failing command does not propagate into the hub client.
                _hubConnection.On<string>("execute-command", async (command) => {
                    await ExecuteCommand(command);
                });

                _hubConnection.On<string>("connection-access-to-web-service-granted", WebServiceAccessGranted);
                _hubConnection.On<string>("connection-access-to-web-service-denied", WebServiceAccessDenied);
                _hubConnection.On<string>("ping", Ping);

                _hubConnection.Closed += WebServiceConnection_Closed;
                _hubConnection.Reconnecting += WebServiceConnection_Reconnecting;
                _hubConnection.Reconnected += WebServiceConnection_Reconnected;

                // Blocks the caller until the first start succeeds or throws, and a throw ends in
                // the catch below. Automatic reconnect only covers drops after a successful start,
                // not this initial attempt.
                _hubConnection.StartAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                _secureConnectStateManagementService.SetInactive();
            }
        }

        private void TryDropExistingConnection()
        {
            if (_hubConnection != null)
            {
                try
                {
                    // Any error while stopping or disposing is swallowed so a broken old
                    // connection cannot block building a new one. Its Closed handler is removed first, so
                    // stopping it does not restart the shared connection.
                    _hubConnection.Closed -= WebServiceConnection_Closed;
                    _hubConnection.StopAsync().GetAwaiter().GetResult();
                    _hubConnection.DisposeAsync().GetAwaiter().GetResult();
                }
                catch (Exception)
                {

                }
            }
        }

        public async Task SubmitCommandToWebServiceAsync(string command, object payload = null)
        {
            // With a null payload the hub method is invoked with no arguments at all, rather than
            // with one null argument.
            if (payload is null)
            {
                await _hubConnection.SendAsync(command);
            }
            else
            {
                await _hubConnection.SendAsync(command, payload);
            }
        }

        /// <summary>
        /// Returns the UTC time of the last ping; it is DateTime.MinValue until the first ping
        /// arrives, so callers can compare it with the current time to tell whether pings have
        /// stopped.
        /// </summary>
        public DateTime GetDateTimeOfLastPing() { 
            return _lastPingReceived;
        }

        #region Web Service Events

        /// <summary>
        /// The ping payload is ignored; only its arrival time is recorded.
        /// </summary>
        private void Ping(string _)
        {
            _lastPingReceived = DateTime.UtcNow;
        }

        /// <summary>
        /// Raised when the connection closes for good, for example after the automatic reconnect
        /// attempts run out. It then retries StartAsync every 10 seconds, with no limit, until one
        /// start succeeds.
        /// </summary>
        private async Task WebServiceConnection_Closed(Exception arg)
        {
            _logger.Info($"Web service connection to FenleLio disrupted. Trying to reestablish connection to FenleLio webservice.");
            _logger.LogException(arg);

            while (true)
            {
                try
                {
                    // This restarts the static connection; a replaced connection has lost this handler
                    // before it is stopped, so only the current one restarts itself.
                    await _hubConnection.StartAsync();
                    _logger.Info($"Reestablished connection to FenleLio webservice.");
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }

                // Reached only after a failed start, since a successful start breaks out of the
                // loop.
                await Task.Delay(TimeSpan.FromSeconds(10));
            }
        }

        private Task WebServiceConnection_Reconnected(string arg)
        {
            _logger.Info($"Reconnected to FenleLio webservice.");
            return Task.CompletedTask;
        }

        private Task WebServiceConnection_Reconnecting(Exception arg)
        {
            _logger.Info($"Reconnecting to FenleLio webservice.");
            _logger.LogException(arg);
            return Task.CompletedTask;

        }

        private async Task ExecuteCommand(string command)
        {
            // The id is read from the raw command string first; the full payload is deserialized
            // only for an RDP request, because the update and log-report commands need no data.
            CommandId incomingCommandId = CommandHelper.GetCommandId(command);

            _logger.Info($"Incoming command: {incomingCommandId}");

            try
            {
                // Ids that match none of the three cases fall through the switch, so the command
                // is only logged.
                switch (incomingCommandId)
                {
                    case CommandId.EstablishRdpConnection:
                        var establishRdpConnectionCommand = JsonConvert.DeserializeObject<RdpRequestDto>(command);

                        _rdpRequestProcessingService.Process(establishRdpConnectionCommand);
                        break;
                    case CommandId.PerformUpdate:
                        await _updateRequestProcessingService.ProcessAsync();
                        break;
                    case CommandId.ReportLogToServer:
                        await _reportLogToServerProcessor.ProcessCommandAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so one failing command does not affect how
                // later commands are handled.
                _logger.Error($"Executing command {incomingCommandId} resulted in an error:");
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// The server's reason is logged and the state turns inactive, but the hub connection
        /// itself is left open.
        /// </summary>
        private void WebServiceAccessDenied(string reason)
        {
            _logger.Error($@"Web service access denied. Reason: {reason}");
            _secureConnectStateManagementService.SetInactive();
        }
        /// <summary>
        /// The argument is ignored; any grant message sets the state active.
        /// </summary>
        private void WebServiceAccessGranted(string _)
        {
            _logger.Info("Web service access granted.");
            _secureConnectStateManagementService.SetActive();
        }
        #endregion Web Service Events

    }
}
