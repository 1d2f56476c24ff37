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
}
