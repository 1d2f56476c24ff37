// Stand-in for the host scripting core (Rhino.Runtime.Code): the variables in scope at a frame of a traced run.

namespace Rhino.Runtime.Code.Execution;

public abstract class ExecFrameScope
{
  public abstract IEnumerable<ExecSlot> GetSlots();
  public abstract bool TryEval(ExecExpression expression, out ExecValue result);
}
