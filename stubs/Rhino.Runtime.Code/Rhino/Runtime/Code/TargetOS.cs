// Stand-in for the host scripting core (Rhino.Runtime.Code): operating system kinds.

namespace Rhino.Runtime.Code;

public enum TargetOS
{
  Any,
  Windows,
  Mac,
  Linux,
}
