// Stand-in for the host scripting core (Rhino.Runtime.Code): .NET runtime kinds.

namespace Rhino.Runtime.Code;

public enum TargetRuntime
{
  CoreClr,
  FullFramework,
}
