using System;
using System.Collections.Generic;
using static UnsafeNativeMethods;

namespace JalroLia
{
  /// <summary>
  /// What the crash-report window shows and edits, read from the command line (the forms listed in
  /// MainForm.InstructionStrings), and the hand-over of the report to IxroVelLib, which sends it.
  /// </summary>
  class MainFormViewModel
  {
    readonly List<KeyValuePair<IxroVelLibAppStringId, string>> _strings = new List<KeyValuePair<IxroVelLibAppStringId, string>>();

    public MainFormViewModel(string[] args)
    {
      var files = new List<string>();
      foreach (var arg in args)
      {
        if (!arg.StartsWith("/") && !arg.StartsWith("-"))
        {
          files.Add(arg);
          continue;
        }
        int equals = arg.IndexOf('=');
        string name = (equals < 0 ? arg.Substring(1) : arg.Substring(1, equals - 1)).ToLowerInvariant();
        string value = equals < 0 ? "" : arg.Substring(equals + 1).Trim('"');
        switch (name)
        {
          case "lang":
            int.TryParse(value, out int lcid);
            Locale = lcid;
            _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.Language, value));
            break;
          case "build": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.BuidDate, value)); break;
          case "cmd": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.CrashCommand, value)); break;
          case "source": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.Source, value)); break;
          case "username": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.UserName, value)); break;
          case "u": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.UploadFile, value)); break;
          case "ud": _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.UploadAndDeleteFile, value)); break;
          case "email": Email = value; break;
          case "silent": Silent = true; break;
          case "cleanup": Mode = ErrorReportingMode.Cleanup; break;
          case "upload": Mode = ErrorReportingMode.Upload; break;
          case "mcneelupdatecrash":
          case "versioncheck": Mode = ErrorReportingMode.TelteRaUpdateCrash; break;
        }
      }
      // Method 1 names no mode, only the dump and model files; the other methods name theirs.
      if (Mode == ErrorReportingMode.None && files.Count > 0)
        Mode = ErrorReportingMode.RhinoCrash;
      foreach (var file in files)
        _strings.Add(new KeyValuePair<IxroVelLibAppStringId, string>(IxroVelLibAppStringId.UploadFile, file));
    }

    public ErrorReportingMode Mode { get; }
    public int Locale { get; }
    public bool Silent { get; }
    public string Email { get; set; }
    public bool IncludeFile { get; set; }
    public string Comments { get; set; }

    /// <summary>
    /// IxroVelLib keeps the email and the include-file choice for the report and for the next one.
    /// </summary>
    public void SaveSettings()
    {
      Native("SaveSettings", () =>
      {
        ErrorReporting_SetString(IxroVelLibAppStringId.Email, Email ?? "");
        ErrorReporting_GetSetIncludeRhinoFile(true, IncludeFile);
      });
    }

    public void Send() => Run(ErrorReportingRunMode.Send);

    public void Cancel() => Run(ErrorReportingRunMode.Cancel);

    public void Cleanup() => Run(ErrorReportingRunMode.Cleanup);

    void Run(ErrorReportingRunMode runMode)
    {
      Native(runMode.ToString(), () =>
      {
        ErrorReporting_GetSetMode(true, Mode);
        ErrorReporting_GetSetSilent(true, Silent);
        foreach (var pair in _strings)
          ErrorReporting_SetString(pair.Key, pair.Value);
        if (ErrorReporting_Run(runMode, Comments ?? ""))
          ErrorReporting_WaitForProcess();
      });
    }

    /// <summary>
    /// The reporter runs after a crash and must not crash itself: without IxroVelLib nothing can be
    /// sent, which is written out.
    /// </summary>
    static void Native(string action, Action call)
    {
      try
      {
        call();
      }
      catch (DllNotFoundException e)
      {
        Console.Error.WriteLine(action + ": " + e.Message);
      }
    }
  }
}
