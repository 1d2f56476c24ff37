// Stand-in for the host scripting core (Rhino.Runtime.Code): what a debugger value is.

namespace Rhino.Runtime.Code.Execution;

public enum ExecValueKind
{
  Value,
  Errored,
  Missing,
}
