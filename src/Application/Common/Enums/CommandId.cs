/*
 * Identifies which kind of command a request from the web service carries.
 */
namespace FenleLio.SecureConnect.Application.Common.Enums
{
    public enum CommandId
    {
        EstablishRdpConnection,
        PerformUpdate,
        ReportLogToServer
    }
}
