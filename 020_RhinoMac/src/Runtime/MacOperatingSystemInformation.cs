/*
 * Reports fixed macOS answers through the operating-system information interface, taking the
 * version from the platform service and reusing it as the build number.
 */
using Rhino.Runtime;

namespace RhinoMac.Runtime
{
    class MacOperatingSystemInformation : IOperatingSystemInformation
    {
        public string InstallationType => "Client";

        public string Edition => "macOS";
        public string ProductName => $"macOS {Version}";
        public string Version => MacPlatformService.GetOperatingSystemVersion();
        public string BuildNumber => Version;
        public bool IsRunningInWindowsContainer => false;
    }
}
