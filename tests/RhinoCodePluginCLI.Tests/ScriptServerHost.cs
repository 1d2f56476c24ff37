using System;
using System.Diagnostics;
using System.IO;
using Rhino;
using RhinoCodePlatform.PriviZa;

namespace RhinoCodePluginCLI.Tests;

// A running host with its script server, started as part 066's StartScriptServer command starts it: part 003's
// platform over the host stand-in and its Eto platform (Registrar.StartPlatform), whose script server (part 063's
// pipe server) starts the platform's languages when a script comes and runs it when the host is idle.
public sealed class ScriptServerHost
{
  public ScriptServerHost()
  {
    Eto.Headless.Platform.Start();
    RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
    Registrar.StartPlatform(true);
  }

  /// <summary>Runs the rhinocode program with <paramref name="args"/> in <paramref name="folder"/>; its exit code and output.</summary>
  public static (int ExitCode, string Output) RunCli(string folder, params string[] args)
  {
    var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
    info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "rhinocode.dll"));
    foreach (var arg in args)
      info.ArgumentList.Add(arg);
    using var process = Process.Start(info);
    var error = process.StandardError.ReadToEndAsync();
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    return (process.ExitCode, output + error.Result);
  }
}
