/*
 * Runs a self-update. ProcessAsync first reads the registry and requires .NET Framework 4.7.2 or
 * later; without it, ProcessAsync throws its own exception. It then deletes any autoupdater left
 * in the install folder, downloads a new one from the location that configuration gives for the
 * current version, and starts it as a hidden process. All three steps use one fixed file path and
 * must run in this order: the delete clears the old copy, the download writes the new one, and the
 * launch runs whatever is on disk. A failed download or launch surfaces as an exception to the
 * caller.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using FenleLio.SecureConnect.Application.Common.Exceptions;
using FenleLio.SecureConnect.Application.Services.Interfaces;
using FenleLio.SecureConnect.Logging;

namespace FenleLio.SecureConnect.CloudService.CommandsProcessing.Update
{
    public class UpdateRequestProcessingService : IUpdateRequestProcessingService
    {
        private readonly IApplicationContextDataManager _applicationContextDataManager;
        private readonly IApplicationConfigurationDataProvider _applicationConfigurationDataProvider;
        private readonly IHiddenLogger _logger;

        /// <summary>
        /// Registry path under HKLM where the full .NET Framework 4 install records its Release
        /// value.
        /// </summary>
        private const string _netFrameworkRegistrySubkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        /// <summary>
        /// Lowest Release value accepted. Any equal or higher value passes the check.
        /// </summary>
        private const int _netFramework472ReleaseKey = 461808;

        public UpdateRequestProcessingService(IApplicationContextDataManager applicationContextDataManager,
                                              IApplicationConfigurationDataProvider applicationConfigurationDataProvider,
                                              IHiddenLogger logger)
        {
            _applicationContextDataManager = applicationContextDataManager;
            _applicationConfigurationDataProvider = applicationConfigurationDataProvider;
            _logger = logger;
        }

        public async Task ProcessAsync()
        {
            if (IsNetFramework472Installed())
            {
                _logger.LogMessage(".NET Framework 4.7.2 or later is installed. Proceeding with the update process.");
                EraseOldAutoupdaterBuild();
                await GetLatestAutoupdaterBuildAsync();
                ExecuteAutoupdater();
            }
            else
            {
                throw new RecommendedNetFrameworkVersionIsNotInstalledException(".NET Framework version 4.7.2 is required but not detected on the machine");
            }
        }

        private bool IsNetFramework472Installed()
        {
            // Opens the 32-bit view of HKLM explicitly instead of the view that matches the
            // process bitness.
            using (RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey netFrameworkRegistrySubkey = baseRegistryKey.OpenSubKey(_netFrameworkRegistrySubkey))
                {
                    // If the key or its Release value is missing, no 4.x full install is recorded.
                    // The method then returns false, and ProcessAsync throws.
                    if (netFrameworkRegistrySubkey != null && netFrameworkRegistrySubkey.GetValue("Release") != null)
                    {
                        // The cast relies on Release being stored as a DWORD, which boxes to int.
                        int releaseKey = (int)netFrameworkRegistrySubkey.GetValue("Release");
                        return CheckFramework472VersionByReleaseKey(releaseKey);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        private void EraseOldAutoupdaterBuild()
        {
            // Removes any copy left by an earlier update before the new build is fetched.
            if (File.Exists(@"C:\Program Files\FenleLio\Secure Connect\FenleLio.SecureConnect.Autoupdater.exe"))
            {
                File.Delete(@"C:\Program Files\FenleLio\Secure Connect\FenleLio.SecureConnect.Autoupdater.exe");
            }
        }

        private async Task GetLatestAutoupdaterBuildAsync()
        {
            var currentVersion = _applicationContextDataManager.GetSecureConnectVersion();
            // With no known current version, nothing is downloaded and the method returns without
            // error.
            if (!string.IsNullOrEmpty(currentVersion))
            {
                // Configuration maps the current version to the base location of the next build.
                // The autoupdater file name is then appended after a forward slash.
                var relativePath = _applicationConfigurationDataProvider.GetNextSecureConnectBuildLocation(currentVersion);
                string buildPath = relativePath + "/FenleLio.SecureConnect.Autoupdater.exe";

                using (var client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(buildPath);
                    // A non-success status throws here, before the target file is opened, so an
                    // error response body is never written as the executable.
                    response.EnsureSuccessStatusCode();

                    // FileMode.Create creates or truncates the file. FileShare.None keeps other
                    // handles off it while it is written.
                    using (var fileStream = new FileStream(@"C:\Program Files\FenleLio\Secure Connect\FenleLio.SecureConnect.Autoupdater.exe", FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }
            }
        }

        private void ExecuteAutoupdater()
        {
            // With UseShellExecute false and CreateNoWindow true, the executable starts directly
            // and shows no console window.
            var processInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = false,
                FileName = @"C:\Program Files\FenleLio\Secure Connect\FenleLio.SecureConnect.Autoupdater.exe"
            };

            var process = new Process
            {
                StartInfo = processInfo
            };

            process.Start();
            // Disposing releases only this handle. The started autoupdater keeps running and is
            // not waited on.
            process.Dispose();
        }

        private bool CheckFramework472VersionByReleaseKey(int releaseKey)
        {
            // A value equal to the constant passes; any value below it fails.
            return releaseKey >= _netFramework472ReleaseKey;
        }
    }
}
