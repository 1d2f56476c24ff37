/*
 * These tests run the rhinocode program as a separate dotnet process against a host started in
 * this process by the ScriptServerHost fixture, then check its exit code and its combined output.
 * Listing finds the pipe named after this process's id. A submitted script prints nothing until
 * the test raises the host's idle event. A project stored as .rhproj builds into an .rhp that the
 * host can load as a plug-in.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using Rhino;
using Rhino.PlugIns;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePluginCLI.Tests;

/// <summary>
/// xUnit makes one ScriptServerHost for all tests of the class, so the platform and its script
/// server are up before the first RunCli call.
/// </summary>
public class CliTests : IClassFixture<ScriptServerHost>
{
  readonly ScriptServerHost m_host;

  public CliTests(ScriptServerHost host) { m_host = host; }

  /// <summary>
  /// Each test gets a new temporary folder as the program's working directory, so relative paths
  /// such as "CliTools.rhproj" and build/ resolve inside it.
  /// </summary>
  static string NewFolder() => Directory.CreateTempSubdirectory("rhinocode_").FullName;

  [Fact]
  public void ListFindsTheScriptServerOfTheRunningHost()
  {
    var (exitCode, output) = ScriptServerHost.RunCli(NewFolder(), "list");

    Assert.Equal(0, exitCode);
    // The id is right-aligned in ten characters before the pipe name: process 4242 gives six
    // spaces, then "4242 rhinocode_remotepipe_4242".
    Assert.Contains($"{Environment.ProcessId,10} rhinocode_remotepipe_{Environment.ProcessId}", output);
  }

  [Fact]
  public void ScriptRunsInTheHostAndPrintsItsOutput()
  {
    var folder = NewFolder();
    var script = Path.Combine(folder, "hello_host.cs");
    // The script computes 6 * 7 when it runs, so "Hello from 42" appears only if the host actually
    // executed it.
    File.WriteAllText(script, "// #! csharp\nusing System;\nConsole.WriteLine(\"Hello from \" + (6 * 7));\n");

    // named, so that no other running host (another test project's) takes it
    var (exitCode, output) = ScriptServerHost.RunCli(folder, "--rhino", $"rhinocode_remotepipe_{Environment.ProcessId}", "script", script);

    Assert.Equal(0, exitCode);
    Assert.Contains("Script exec submittted with id -> ", output);
    // the host runs the script when it is idle, printing to its console
    var console = Console.Out;
    var hostOutput = new StringWriter();
    Console.SetOut(hostOutput);
    try { RhinoApp.RaiseIdle(); }
    finally { Console.SetOut(console); }
    Assert.Contains("Hello from 42", hostOutput.ToString());
  }

  [Fact]
  public void ProjectBuildMakesAPlugIn()
  {
    var folder = NewFolder();
    File.WriteAllText(Path.Combine(folder, "SayHello.cs"), "// #! csharp\nusing System;\nConsole.WriteLine(\"Hello\");\n");
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "CliTools";
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(Path.Combine(folder, "SayHello.cs"))));
    project.Store(new Uri(Path.Combine(folder, "CliTools.rhproj")).GetStorage());

    // For host major version 8 this is "8-win", and the plug-in is expected at
    // build/rh8-win/CliTools.rhp.
    var target = $"{RhinoApp.Version.Major}-win";
    var (exitCode, output) = ScriptServerHost.RunCli(folder, "project", "build", "CliTools.rhproj", "--buildversion", "1.2.3", "--buildtarget", target);

    Assert.Equal(0, exitCode);
    Assert.Contains("Completed", output);
    var rhp = Path.Combine(folder, "build", $"rh{target}", "CliTools.rhp");
    Assert.Equal("1.2.3.0", System.Reflection.AssemblyName.GetAssemblyName(rhp).Version.ToString());
    Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(AssemblyLoadContext.Default.LoadFromAssemblyPath(rhp), out var plugIn, out _));
    Assert.Contains(plugIn.GetCommands(), c => c.EnglishName == "SayHello");
  }

  // A project that records no host (saved before the host was recorded) is not built: the build error is
  // printed and the program exits with 1.
  [Fact]
  public void ProjectBuildReportsABuildErrorAndFails()
  {
    var folder = NewFolder();
    new PriviZaProject(Guid.NewGuid(), new PriviZaProjectSettings(PriviZaProject.CreateBuildTarget(RhinoApp.Version.Major), null))
      .Store(new Uri(Path.Combine(folder, "Old.rhproj")).GetStorage());

    var (exitCode, output) = ScriptServerHost.RunCli(folder, "project", "build", "Old.rhproj");

    // Exit code 1 is the only failure code these tests see; an unknown command still exits with 0.
    Assert.Equal(1, exitCode);
    Assert.Contains("Build Error: Project file is saved on Rhino 8.9 or earlier", output);
  }

  [Fact]
  public void UnknownCommandPrintsUsage()
  {
    var (exitCode, output) = ScriptServerHost.RunCli(NewFolder(), "frobnicate");

    // Only the usage text tells this run apart from a successful command, because the exit code is
    // 0 here too.
    Assert.Equal(0, exitCode);
    Assert.Contains("Usage:  rhinocode [<OPTIONS>] <COMMAND> <ARGUMENTS>", output);
  }
}
