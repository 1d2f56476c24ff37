// Stand-in for the host scripting core (Rhino.Runtime.Code): the runtime a language runs code in.
using System.Globalization;

namespace Rhino.Runtime.Code.Languages;

public interface IRuntime
{
  CultureInfo CurrentCulture { get; set; }
  IEnumerable<CompileReference> GetReferences(TargetFramework framework);
  IEnumerable<System.Reflection.Assembly> GetGeneratedAssemblies();
  void Reload();
  void Reset();

#if NET
  /// <summary>Lays a runtime package out in the runtime's folder; returns where (runtimes without packages of their own
  /// lay it out in the scripting folder).</summary>
  /// <summary>Adds an assembly the runtime's code can use (runtimes without references of their own keep none).</summary>
  void AddReference(CompileReference reference) { }

  string AddPackage(Environments.RuntimePackage package)
  {
    var directory = System.IO.Path.Combine(RhinoCode.Directory, "packages", package.Id);
    var result = package.ExtractZipTo(directory, overwrite: true);
    if (result.Failure) throw new InvalidOperationException(result.Message);
    return directory;
  }
#endif
}
