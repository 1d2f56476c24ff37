// Stand-in for the host scripting core (Rhino.Runtime.Code): how a variable of a traced run is accessed.

namespace Rhino.Runtime.Code.Execution;

[Flags]
public enum ExecSlotAccess
{
  Variable = 0,
  Instrumentation = 1,
  ImplicatedPython = 2,
  Private = 4,
  Static = 8,
  Writable = 16,
}
