// Stand-in for the host scripting core (Rhino.Runtime.Code): the runtime of a language that has none.
using System.Globalization;

namespace Rhino.Runtime.Code.Languages;

public sealed class NoRuntime : IRuntime
{
  public static NoRuntime None { get; } = new NoRuntime();

  NoRuntime() { }

  public CultureInfo CurrentCulture { get; set; } = CultureInfo.InvariantCulture;
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
  public IEnumerable<System.Reflection.Assembly> GetGeneratedAssemblies() => Array.Empty<System.Reflection.Assembly>();
  public void Reload() { }
  public void Reset() { }
}
