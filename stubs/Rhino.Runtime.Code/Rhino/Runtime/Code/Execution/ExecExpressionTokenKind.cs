// Stand-in for the host scripting core (Rhino.Runtime.Code): what a step of an expression does: read a member or an item of a sequence.

namespace Rhino.Runtime.Code.Execution;

public enum ExecExpressionTokenKind
{
  Member,
  Sequence,
}
