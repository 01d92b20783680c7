/*
 * Uploads the log file that the logging service is currently writing to the web service. The
 * target URL is built from the configured web service address and the SecureConnect id, and the
 * file is streamed as the body of an HTTP POST. A non-success response throws, so the confirmation
 * message is only logged after the server accepts the upload.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FenleLio.SecureConnect.Application.Interfaces;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;

namespace FenleLio.SecureConnect.Application.Services
{
    /// <summary>
    /// Posts the agent's log file to the web service over HTTP; a hub message is too small for a log.
    /// </summary>
    public class ReportLogToServerProcessor : IReportLogToServerProcessor
    {
        private readonly ILoggingService _logger;
        private readonly IApplicationConfigurationDataProvider _applicationConfigurationDataProvider;
        private readonly IApplicationContextDataManager _applicationContextDataManager;

        public ReportLogToServerProcessor(ILoggingService logger,
            IApplicationConfigurationDataProvider applicationConfigurationDataProvider,
            IApplicationContextDataManager applicationContextDataManager)
        {
            _logger = logger;
            _applicationConfigurationDataProvider = applicationConfigurationDataProvider;
            _applicationContextDataManager = applicationContextDataManager;
        }

        public async Task ProcessCommandAsync()
        {
            // With address A and id 42, the upload goes to A/logs/42.
            var url = $"{_applicationConfigurationDataProvider.GetWebServiceDns()}/logs/{_applicationContextDataManager.GetSecureConnectId()}";

            // NLog keeps writing the file, so it is opened for shared reading.
            using (var logFile = new FileStream(_logger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, new StreamContent(logFile));
                // A non-2xx status throws HttpRequestException here, which skips the confirmation
                // message and passes the error to the caller after both using blocks dispose.
                response.EnsureSuccessStatusCode();
            }
            _logger.Info("Log file reported to the web service.");
        }
    }
}
