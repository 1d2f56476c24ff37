// Stand-in for the host scripting core (Rhino.Runtime.Code): .NET framework kinds.

namespace Rhino.Runtime.Code;

public enum TargetFrameworkKind
{
  NETFramework,
  NETCore,
}
