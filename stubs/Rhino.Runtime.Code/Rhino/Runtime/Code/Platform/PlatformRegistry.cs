// Stand-in for the host scripting core (Rhino.Runtime.Code): the platforms registered with the core (none here: they add no references).

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformRegistry
{
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
}
