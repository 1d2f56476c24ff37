// Stand-in for the host SDK: Rhino.RhinoApp, the application object. Text goes to the console,
// events are raised by the host example, and every licence or sign-in query answers
// "not licensed, not signed in".
using System;

namespace Rhino
{
  public static class RhinoApp
  {
    public static Version Version { get; } = new Version(9, 3, 26326, 6001);
    public static int ExeVersion => Version.Major;
    public static DateTime BuildDate { get; } = new DateTime(2026, 11, 22);
    public static string VersionControlRevision => string.Empty;
    public static Guid CurrentRhinoId { get; } = new Guid("a8e2e34c-3a9d-4b7e-9a52-0c5d1c1a9d10");

    public static void WriteLine() => Console.WriteLine();
    public static void WriteLine(string message) => Console.WriteLine(message);
    public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);
    public static void Write(string message) => Console.Write(message);
    public static void Write(string format, params object[] args) => Console.Write(format, args);

    public static string CommandPrompt { get; set; } = string.Empty;
    public static void SetCommandPrompt(string prompt) => CommandPrompt = prompt ?? string.Empty;
    public static void SetCommandPrompt(string prompt, string promptDefault) => CommandPrompt = prompt ?? string.Empty;

    /// <summary>Hook for the host example: runs a command line; RunScript hands its text here.</summary>
    public static Func<string, bool, bool> ScriptRunner { get; set; }

    public static bool RunScript(string script, bool echo) => ScriptRunner != null && ScriptRunner(script, echo);
    public static bool RunScript(string script, string mruDisplayString, bool echo) => RunScript(script, echo);
    public static bool RunScript(uint documentSerialNumber, string script, bool echo) => RunScript(script, echo);

    /// <summary>Hook for the host: the handle of its main window (none, zero, unless a host sets one).</summary>
    public static IntPtr HostMainWindowHandle { get; set; }
    public static IntPtr MainWindowHandle() => HostMainWindowHandle;
    public static void SetFocusToMainWindow() { }
    public static void SetFocusToMainWindow(RhinoDoc doc) { }
    public static void Wait() { }

    public static bool InvokeRequired => false;
    /// <summary>Hands the call to the UI thread (the Eto application's, at once where there is none).</summary>
    public static void InvokeOnUiThread(Delegate method, params object[] args)
    {
      if (Eto.Forms.Application.Instance is Eto.Forms.Application application)
        application.AsyncInvoke(() => method?.DynamicInvoke(args));
      else
        method?.DynamicInvoke(args);
    }

    public static bool IsRunningHeadless => true;
    public static bool RunningInHeadlessMode => true;
    public static bool IsRunningAutomated => false;
    public static bool IsRunningBatchMode => false;
    public static bool RunningOnVMWare() => false;
    public static Guid Rhino5Id { get; } = new Guid("4f5d8a2b-9c3e-4d61-8b7a-2e9f0c6d1a35");
    public static int ExeServiceRelease => Version.Build;

    /// <summary>The stand-in's data folder (under the user's or the machine's application data).</summary>
    public static string GetDataDirectory(bool userData, bool createIfMissing)
    {
      var root = Environment.GetFolderPath(userData ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData);
      var path = System.IO.Path.Combine(string.IsNullOrEmpty(root) ? System.IO.Path.GetTempPath() : root, "CadHost", Version.Major + ".0");
      if (createIfMissing)
        System.IO.Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>Number of commands running.</summary>
    public static int InCommand() => Commands.Command.GetCommandStack().Length;

    public static bool RunMenuScript(string script) => RunScript(script, false);

    /// <summary>Keystrokes go to the command line: the text is queued as the next answer.</summary>
    public static void SendKeystrokes(string characters, bool appendReturn) => Input.HostInput.Enqueue(characters);

    public static void SetCommandPromptMessage(string prompt) => CommandPrompt = prompt ?? string.Empty;

    public static object GetPlugInObject(string plugin) => null;
    /// <summary>A host allows internet access unless its administrator forbids it; none does here.</summary>
    public static bool IsInternetAccessAllowed => true;

    // Licence and sign-in queries: never licensed, never signed in, nothing left.
    public static bool IsLicenseValidated => false;
    public static bool LicenseExpires => true;
    public static int DaysUntilExpiration => 0;
    public static bool IsEvaluation => false;
    public static string LicenseUserName => string.Empty;
    public static string LicenseUserOrganization => string.Empty;
    public static string SerialNumber => string.Empty;
    public static bool UserIsLoggedIn => false;
    public static string LoggedInUserName => string.Empty;
    public static ApplicationSettings.Installation InstallationType => ApplicationSettings.Installation.Undefined;
    public static string InstallationTypeString => InstallationType.ToString();
    public static bool IsCloudZooNode => false;
    public static System.Drawing.Image LoggedInUserAvatar => null;
    public static int UpdatesAndStatisticsStatus => 0;
    public static bool AskUserForRhinoLicense(bool standalone, IntPtr parent) => false;
    public static bool RefreshRhinoLicense() => false;
    public static event EventHandler<Runtime.LicenseStateChangedEventArgs> LicenseStateChanged;

    public static event EventHandler Idle;
    public static event EventHandler Closing;
    public static event EventHandler Initialized;
    public static event EventHandler AppSettingsChanged;
    public static event EventHandler EscapeKeyPressed;

    /// <summary>Hook for the host example: raises Idle once, as the host does when it waits for input.</summary>
    public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

    /// <summary>Hook for the host example: raises Closing, as the host does when it exits.</summary>
    public static void RaiseClosing() => Closing?.Invoke(null, EventArgs.Empty);

    /// <summary>Hook for the host example: raises Initialized once the plug-ins are loaded.</summary>
    public static void RaiseInitialized() => Initialized?.Invoke(null, EventArgs.Empty);

  }
}
