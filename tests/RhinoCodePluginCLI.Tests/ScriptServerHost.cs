using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Loader;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Remote.Server;

namespace RhinoCodePluginCLI.Tests;

// A running host with its script server, started as part 066's StartScriptServer command starts it (part 066
// and the scripting platform, part 003, are not built yet): the platform over the host stand-in, the C#
// language, and part 063's pipe server, which runs scripts when the host is idle.
public sealed class ScriptServerHost
{
  public PipeServer Server { get; }

  public ScriptServerHost()
  {
    RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
    RhinoCode.Languages.Register(new TestCSharp());
    Server = new PipeServer(new HostPlatform(), RhinoCode.Logger);
    Server.Start();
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

sealed class HostPlatform : IPlatform
{
  public HostPlatform() { RhinoApp.Idle += (s, e) => Idle?.Invoke(this); }

  public PlatformIdentity Id { get; } = new PlatformIdentity("PriviZa", RhinoApp.Version);
  public IPlatformDocument ActiveDocument => new HostDocument(RhinoDoc.ActiveDoc);
  public event Action<IPlatform> Idle;
}

sealed class HostDocument : IPlatformDocument
{
  readonly RhinoDoc m_doc;
  public HostDocument(RhinoDoc doc) { m_doc = doc; }
  public string Title => string.IsNullOrEmpty(m_doc?.Name) ? "Untitled" : m_doc.Name;
  public string Location => m_doc?.Path ?? string.Empty;
  public DocumentViewport ActiveViewport => null;
}

sealed class TestCSharp : CSharp<TestCSharpCode>
{
  public TestCSharp() : base("csharp", "teltera.roslyn.csharp") { }

  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.CSharpSpecifiers;
  public override TestCSharpCode CreateCode() => new TestCSharpCode(this);

  protected override RuntimePackage GetNETCoreFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetWindowsDesktopFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetNETFrameworkFallbackPackage(TargetFramework f) => null;
}

sealed class TestCSharpCode : CSharpCode
{
  public TestCSharpCode(TestCSharp lang) : base(lang, lang.CSharpVersion, "// #! csharp\nusing System;\n", false) { }

  protected override AssemblyLoadContext GetHostLoadContext() => AssemblyLoadContext.Default;
}
