// Stand-in for the host scripting core (Rhino.Runtime.Code): the Python 3 runtime: the engine (CPython through pythonnet,
// see CPythonEngine), its folder (<scripting folder>/<runtime id>, with site-interop for the runtime's own modules) and the
// runtime packages laid out there, whose folders go on the module search path.
using System.Globalization;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public sealed class CPythonRuntime : IRuntime
{
  readonly string m_id;
  readonly List<string> m_searchPaths = new List<string>();

  public CPythonRuntime(string id)
  {
    m_id = id;
    RuntimeDirectory = System.IO.Path.Combine(RhinoCode.Directory, id);
  }

  public string RuntimeDirectory { get; }

  /// <summary>The engine, once started.</summary>
  public CPythonEngine Engine { get; private set; }

  /// <summary>Folders of the runtime's own modules (site-interop and the runtime packages), searched before the engine's.</summary>
  public IEnumerable<string> SearchPaths => m_searchPaths;

  public CultureInfo CurrentCulture { get; set; } = CultureInfo.InvariantCulture;
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
  public IEnumerable<System.Reflection.Assembly> GetGeneratedAssemblies() => Array.Empty<System.Reflection.Assembly>();
  public void Reload() { }
  public void Reset() { }

  /// <summary>Starts the engine and lays out the runtime's folder.</summary>
  public void Start()
  {
    Engine = CPythonEngine.Start(m_id);
    var interop = System.IO.Path.Combine(RuntimeDirectory, "site-interop");
    interop.EnsureDirectory();
    m_searchPaths.Add(interop);
  }

  /// <summary>Lays the package out in the runtime's folder and puts it on the search path; returns its folder.</summary>
  public string AddPackage(RuntimePackage package)
  {
    var directory = System.IO.Path.Combine(RuntimeDirectory, package.Id);
    var result = package.ExtractZipTo(directory, overwrite: true);
    if (result.Failure) throw new InvalidOperationException(result.Message);
    m_searchPaths.Insert(0, directory);
    return directory;
  }
}
