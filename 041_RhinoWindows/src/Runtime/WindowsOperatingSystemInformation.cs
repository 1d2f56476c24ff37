/*
 * Reports Windows version details by reading string values from the 64-bit local-machine registry
 * view under the Windows NT CurrentVersion key, giving "Unknown" when a key cannot be opened or
 * reading throws. The installation type is worked out once and kept in a shared HostUtils field
 * while non-null. Cloud entitlement is checked first; then a server install may be reported as a
 * client, and a Windows container is reported as a server.
 */
using System;
using Microsoft.Win32;
using Rhino;
using Rhino.Runtime;

namespace RhinoWindows.Runtime
{
    class WindowsOperatingSystemInformation : IOperatingSystemInformation
    {
        /// <summary>
        /// Retrieves Windows information from the registry.
        /// </summary>
        private string GetOperatingSystemInfo(string key)
        {
            try
            {
                var keyLocal = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (keyLocal == null)
                    return "Unknown";
                var localSubKey = keyLocal.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (localSubKey == null)
                    return "Unknown";
                // A missing value, or one that is not a string, gives null rather than "Unknown",
                // because the as cast does not throw.
                return localSubKey.GetValue(key) as string;
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }


        /// <summary>
        /// Caches the helper's result in the shared HostUtils field, so a null result is recomputed
        /// on the next access.
        /// </summary>
        public string InstallationType => HostUtils._installationType ?? (HostUtils._installationType = InstallationTypeHelper());

        private string InstallationTypeHelper()
        {
            var retVal = GetOperatingSystemInfo("InstallationType");
            HostUtils.AppendToLog($"InstallationType: {retVal}");
            CloudHostUtils.CheckEntitlement();
            // An entitled cloud host wins over every registry-based rule below.
            if(CloudHostUtils.IsEntitled)
            {
                HostUtils.AppendToLog("InstallationType returning: MarketplaceAWS");
                return "MarketplaceAWS";
            }

            // check for RHINO_TOKEN env var override at the point where we're considering returning true for a client.
            var rhinoTokenEnv = Environment.GetEnvironmentVariable("RHINO_TOKEN");
            // A token made only of whitespace counts as absent, so it cannot block the client
            // override.
            var rhinoTokenEnvPresent = !string.IsNullOrWhiteSpace(rhinoTokenEnv);
            // if running interactively is allowed on a "server install", consider it a client...
            if (0 == String.Compare(retVal, "server", true) && !rhinoTokenEnvPresent && HostUtils.IsRhinoAllowedToRunInteractivelyOnWindowsServer) // value could be 'Server' or 'Server Core'...
                return "Client";

            // https://docs.microsoft.com/en-us/virtualization/windowscontainers/about/container-base-images
            if (HostUtils.RunningInWindowsContainer) 
                return "Server";

            // Falls back to the raw registry value, which may be null or "Unknown".
            return retVal;
        }


        /// <summary>
        /// Unlike InstallationType, these properties read the registry again on every access.
        /// </summary>
        public string Edition => GetOperatingSystemInfo("EditionID");

        public string ProductName => GetOperatingSystemInfo("ProductName");

        public string Version => GetOperatingSystemInfo("CurrentVersion");

        public string BuildNumber => GetOperatingSystemInfo("CurrentBuildNumber");

        public bool IsRunningInWindowsContainer => HostUtils.RunningInWindowsContainer;

    }
}
