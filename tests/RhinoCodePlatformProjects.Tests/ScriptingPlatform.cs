using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.PriviZa;

namespace RhinoCodePlatformProjects.Tests;

// The scripting platform (part 003) as the host starts it (on its Eto platform) when part 066's script editor opens,
// where projects are made (Registrar.StartScripting): the platform, its languages (its C#, IronPython, the older node
// editor's, ...) and its project server (PriviZaProjectServer.Instance), which built plug-ins call to read their
// project, run their commands and read the scripts of their components. The host gives plug-ins
// built for Rhino 7 hosts its Python (here over the platform's IronPython language), and the user's packages folder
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
      Eto.Headless.Platform.Start();
      LayOutPackages();
      PythonScript.Engine = () => new TestPythonScript();
      Registrar.StartScripting(true);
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

// The host's Python as plug-ins use it: the platform's IronPython language; the variables set are the
// script's inputs and outputs, its search paths are put first on Python's.
sealed class TestPythonScript : PythonScript
{
  readonly RunContext m_context = new RunContext();
  readonly HashSet<string> m_variables = new HashSet<string>();
  string[] m_searchPaths = Array.Empty<string>();

  public override bool ExecuteScript(string script)
  {
    if (m_searchPaths.Length > 0)
      script = $"import sys; sys.path[0:0] = [{string.Join(", ", m_searchPaths.Select(p => $"r'{p}'"))}]\n" + script;
    var code = RhinoCode.Languages.QueryLatest(LanguageSpec.IronPython2).CreateCode(script);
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
