/*
 * Supplies this installation's identity: the id and activation code come from app settings, and
 * the version comes from the executing assembly.
 */
using System.Configuration;
using System.Reflection;
using FenleLio.SecureConnect.Application.Services.Interfaces;

namespace FenleLio.SecureConnect.Application.Services
{
    public class ApplicationContextDataManager : IApplicationContextDataManager
    {
        public string GetSecureConnectId()
        {
            // ConfigurationManager returns null when this key is absent from appSettings.
            return ConfigurationManager.AppSettings["SecureConnectId"];
        }

        public string GetSecureConnectActivationKey()
        {
            // The setting key here is ActivationCode, not ActivationKey.
            return ConfigurationManager.AppSettings["ActivationCode"];
        }

        public string GetSecureConnectVersion()
        {
            // Assembly versions have four parts, so this yields text such as 1.0.0.0.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
