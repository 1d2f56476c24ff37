// Stand-in for the host SDK: Rhino.Runtime.HostUtils, facts about the running host and its named
// callbacks (registered and run in memory).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Rhino.Runtime
{
  public static class HostUtils
  {
    static readonly Dictionary<string, EventHandler<NamedParametersEventArgs>> g_callbacks = new Dictionary<string, EventHandler<NamedParametersEventArgs>>();

    public static bool RunningOnWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    public static bool RunningInDarkMode => false;
    public static bool RunningInRhino => true;
    public static bool RunningAsRhinoInside => false;
    public static bool RunningOnServer => false;
    /// <summary>Not on a cloud instance here: no instance metadata service is asked, and there is no identity document.</summary>
    public static bool RunningInEC2() => false;
    public static string EC2IdentityDocument => null;
    public static string EC2IdentityDocumentPkcs7 => null;
    public static bool IsRhinoAllowedToRunInteractivelyOnWindowsServer => false;
    /// <summary>The operating system's installation type, cached by the platform layer (part 041).</summary>
    internal static string _installationType;
    public static bool RunningInWindowsContainer => false;
    public static bool RunningInNetCore => !RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.Ordinal);

    /// <summary>The folder the SDK assembly was loaded from.</summary>
    public static string RhinoAssemblyDirectory => Path.GetDirectoryName(typeof(HostUtils).Assembly.Location);

    public static string[] GetAssemblySearchPaths() => new[] { RhinoAssemblyDirectory };

    /// <summary>The folder the package manager installs plug-ins into, under the host's data folder.</summary>
    public static string AutoInstallPlugInFolder(bool currentUser) =>
      Path.Combine(RhinoApp.GetDataDirectory(currentUser, false), "packages");

    public static Assembly LoadAssemblyFrom(string path) => Assembly.LoadFrom(path);

    public static void InitializeRhinoCommon() { }

    public static void DebugString(string msg) => Debug.WriteLine(msg);

    public static void AppendToLog(string message) => Trace.WriteLine(message);

    public delegate void ExceptionReportDelegate(string source, Exception exception);

    public static event ExceptionReportDelegate OnExceptionReport;
    /// <summary>No device id is kept here: empty.</summary>
    public static Guid DeviceId => Guid.Empty;

    public static void RegisterNamedCallback(string name, EventHandler<NamedParametersEventArgs> callback) => g_callbacks[name] = callback;

    /// <summary>Runs the callback registered under the name; false when there is none.</summary>
    public static bool ExecuteNamedCallback(string name, NamedParametersEventArgs args)
    {
      if (!g_callbacks.TryGetValue(name, out var callback) || callback == null)
        return false;
      callback(null, args);
      return true;
    }

    public static void ExceptionReport(Exception ex) => ExceptionReport(null, ex);

    public static void ExceptionReport(string source, Exception ex)
    {
      RhinoApp.WriteLine(string.IsNullOrEmpty(source) ? ex?.ToString() : source + ": " + ex);
      OnExceptionReport?.Invoke(source, ex);
    }

    public static void RhinoCommonExceptionHandler(string source, object sender, Exception ex) => ExceptionReport(source, ex);

    public static void UnhandledThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) => ExceptionReport("thread", e.Exception);
  }
}
