using System;
using System.Collections.Generic;
using System.Runtime.Loader;
using Rhino;
using Rhino.Commands;
using Result = Rhino.Commands.Result;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;

namespace RhinoCodePlatformProjects.Tests;

// What the scripting platform (part 003, not built yet) brings to the host for script projects: its C#
// language, the editor's project (which records the host it is saved in and targets it), and the project
// server that built plug-ins call to read their project and run their commands.
static class ScriptingPlatform
{
  static readonly object s_lock = new object();
  static bool s_started;

  public static void Start()
  {
    lock (s_lock)
    {
      if (s_started)
        return;
      RhinoCode.Languages.Register(new TestCSharp());
      RhinoCode.ProjectServers.Register(new TestProjectServer());
      s_started = true;
    }
  }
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

// The editor's project: saved with the host it is edited in, targeting that host's major version.
sealed class EditorProject : PriviZaProject
{
  public EditorProject()
  {
    Host = new Host("PriviZa", new HostVersion(RhinoApp.Version));
    Settings = new PriviZaProjectSettings(CreateBuildTarget(RhinoApp.Version.Major), null);
  }
}

// The platform's project server as built plug-ins use it: "plugins/v1/deserialize" reads the embedded
// project, "plugins/v1/run" runs a command's script and answers the command result.
sealed class TestProjectServer : BasePriviZaProjectServer
{
  public override IEnumerable<Param> GetArguments(LanguageSpec languageSpec) => Array.Empty<Param>();
  public override IEnumerable<Param> GetArguments(IProject project, Code code) => Array.Empty<Param>();
  public override bool TryPrepareContext(LanguageSpec languageSpec, RunContext context) => false;
  public override bool TryPrepareContext(IProject project, Code code, RunContext context) => false;
  public override bool TryPrepareContext(Rhino.Runtime.Code.Testing.IStoredTestsLibrary tests, Rhino.Runtime.Code.Editor.Models.StoredTest test, RunContext context) => false;

  public override bool TryInvoke(string endpoint, InvokeContext context)
  {
    switch (endpoint)
    {
      case "plugins/v1/deserialize":
        context.Outputs["project"] = PriviZaProject.DecryptProject<PriviZaProject>((string)context.Inputs["projectData"]);
        return true;
      case "plugins/v1/run":
        var project = (PriviZaProject)context.Inputs["project"];
        var code = ((PriviZaProjectCode)project.Find((Guid)context.Inputs["projectId"])).CreateCode();
        try
        {
          code.Run(new RunContext());
          context.Outputs.Set(COMMAND_RESULT_PARAM, Result.Success);
        }
        catch (Exception e)
        {
          RhinoApp.WriteLine($"Error occurred running command \"{((Command)context.Inputs["command"]).EnglishName}\" | {e.Message}");
          context.Outputs.Set(COMMAND_RESULT_PARAM, Result.Failure);
        }
        return true;
    }
    return false;
  }
}
