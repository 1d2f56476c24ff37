using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Rhino;
using Rhino.Commands;
using Result = Rhino.Commands.Result;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.GH1;
using Grasshopper.Kernel;

namespace RhinoCodePlatformProjects.Tests;

// What the scripting platform (part 003, not built yet) brings to the host for script projects: its C#
// language, the editor's project (which records the host it is saved in and targets it), and the project
// server that built plug-ins call to read their project, run their commands and read the scripts of their
// components. The host gives plug-ins
// built for Rhino 7 hosts its Python (here part 059's Python 2 language), and the user's packages folder
// holds the host SDK packages a Rhino 7 target is compiled against (RhinoCommon and Grasshopper 7, the
// vendor's: their stand-ins are laid out as them).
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
      LayOutPackages();
      PythonScript.Engine = () => new TestPythonScript();
      RhinoCode.Languages.Register(new TestCSharp());
      RhinoCode.ProjectServers.Register(new TestProjectServer());
      s_started = true;
    }
  }

  // The user's packages folder, with the host SDK stand-ins as RhinoCommon and Grasshopper 7.0.0 (.NET Framework 4.8).
  static void LayOutPackages()
  {
    var user = Environment.GetEnvironmentVariable("NUGET_PACKAGES") is { Length: > 0 } packages
      ? packages : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
    var folder = Directory.CreateTempSubdirectory("rhproj_packages_").FullName;
    foreach (var package in Directory.GetDirectories(user))
      Directory.CreateSymbolicLink(Path.Combine(folder, Path.GetFileName(package)), package);
    foreach (var (id, sdk) in new[] { ("rhinocommon", "RhinoCommon.dll"), ("grasshopper", "Plug-ins/Grasshopper/Grasshopper.dll") })
    {
      var lib = Directory.CreateDirectory(Path.Combine(folder, id, "7.0.0", "lib", "net48")).FullName;
      File.Copy(Path.Combine(AppContext.BaseDirectory, sdk), Path.Combine(lib, Path.GetFileName(sdk)));
    }
    Environment.SetEnvironmentVariable("NUGET_PACKAGES", folder);
  }
}

// The host's Python as plug-ins use it: the scripting core's Python 2 language; the variables set are the
// script's inputs and outputs, its search paths are put first on Python's.
sealed class TestPythonScript : PythonScript
{
  static readonly TestPython2 s_python2 = new TestPython2();

  readonly RunContext m_context = new RunContext();
  readonly HashSet<string> m_variables = new HashSet<string>();
  string[] m_searchPaths = Array.Empty<string>();

  public override bool ExecuteScript(string script)
  {
    if (m_searchPaths.Length > 0)
      script = $"import sys; sys.path[0:0] = [{string.Join(", ", m_searchPaths.Select(p => $"r'{p}'"))}]\n" + script;
    var code = s_python2.CreateCode(script);
    foreach (var name in m_variables)
    {
      code.Inputs.Add(name);
      code.Outputs.Add(name);
    }
    // The script prints on the host's command line.
    var output = new MemoryStream();
    m_context.OutputStream = output;
    try
    {
      code.Run(m_context);
      return true;
    }
    catch (Exception e)
    {
      RhinoApp.WriteLine(e.Message);
      return false;
    }
    finally
    {
      RhinoApp.Write(System.Text.Encoding.UTF8.GetString(output.ToArray()));
    }
  }

  public override bool ContainsVariable(string name) => m_context.Outputs.TryGet(name, out object _);
  public override object GetVariable(string name) => m_context.Outputs.TryGet(name, out object value) ? value : null;

  public override void SetVariable(string name, object value)
  {
    m_variables.Add(name);
    m_context.Inputs[name] = value;
  }

  protected override string[] GetSearchPaths() => m_searchPaths;
  protected override void SetSearchPaths(string[] paths) => m_searchPaths = paths;
}

// Part 059's IronPython language as the platform binds it for Python 2; its runtime's standard library is not in
// the repository, so the runtime is taken as deployed (its config file is written).
sealed class TestPython2 : IronPython<TestPython2Code>
{
  const string RuntimeIdentifier = "py27-projects-tests";

  static TestPython2()
  {
    var directory = Path.Combine(RhinoCode.Directory, RuntimeIdentifier);
    Directory.CreateDirectory(directory);
    IronPythonRuntimeConfigs.TryStoreConfigs(
      new IronPythonRuntimeConfigs(Path.Combine(directory, "config.json"), IronPythonRuntime.RuntimePatchNumber));
  }

  public TestPython2() : base("IronPython", "teltera.ironpython.python") { }

  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = Array.Empty<ILanguageSpecifier>();
  public override TestPython2Code CreateCode() => new TestPython2Code(this);
  protected override string CreateRuntimeId(int major, int minor, int patch) => RuntimeIdentifier;
}

sealed class TestPython2Code : IronPythonCode
{
  public TestPython2Code(TestPython2 lang) : base(lang, string.Empty, false) { }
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
      case "plugins/v1/gh/deserialize":
        context.Outputs["script"] = new TestComponentScript(PriviZaProject.DecryptProject<IScriptArchive>((string)context.Inputs["scriptData"]));
        return true;
    }
    return false;
  }
}

// The platform's script of a built component (part 003's Grasshopper1Script): its code runs once a solution
// step. (The scripts read from a definition have no inputs or outputs, see README.)
public sealed class TestComponentScript
{
  readonly Code m_code;

  public TestComponentScript(IScriptArchive archive) => m_code = RhinoCode.Languages.QueryLatest(archive.LanguageSpec).CreateCode(archive.Text);

  public void AddedToDocument(GH_Component component, GH_Document document) { }
  public void RemovedFromDocument(GH_Component component, GH_Document document) { }
  public void BeforeSolve(GH_Component component) { }
  public void AfterSolve(GH_Component component) { }
  public void Solve(GH_Component component, IGH_DataAccess access) => m_code.Run(new RunContext());
}
