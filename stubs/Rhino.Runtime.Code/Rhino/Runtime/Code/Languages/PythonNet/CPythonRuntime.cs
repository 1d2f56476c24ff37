// Stand-in for the host scripting core (Rhino.Runtime.Code): the folder of a Python 3 runtime (none is installed here).
using System.Globalization;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public sealed class CPythonRuntime : IRuntime
{
  public CPythonRuntime(string id) { RuntimeDirectory = System.IO.Path.Combine(RhinoCode.Directory, id); }

  public string RuntimeDirectory { get; }
  public CultureInfo CurrentCulture { get; set; } = CultureInfo.InvariantCulture;
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
  public IEnumerable<System.Reflection.Assembly> GetGeneratedAssemblies() => Array.Empty<System.Reflection.Assembly>();
  public void Reload() { }
  public void Reset() { }
}
