// Stand-in for the host scripting core (Rhino.Runtime.Code): what a code does with the output streams after a run.

namespace Rhino.Runtime.Code.Execution;

public enum ResetStreamPolicy
{
  ResetWithDefault,
  ResetWithNew,
  ResetWithPrev,
  Never,
}
