/*
 * Reads the web service address from app settings and builds the location of an update build from
 * it.
 */
using System.Configuration;
using FenleLio.SecureConnect.Application.Services.Interfaces;

namespace FenleLio.SecureConnect.Application.Services
{
    public class ApplicationConfigurationDataProvider : IApplicationConfigurationDataProvider
    {
        public string GetWebServiceDns()
        {
            return ConfigurationManager.AppSettings["WebServiceDns"];
        }

        public string GetNextSecureConnectBuildLocation(string currentVersion)
        {
            return $"{GetWebServiceDns()}/builds/{currentVersion}";
        }
    }
}
