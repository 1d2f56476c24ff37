// Stand-in for the host scripting core (Rhino.Runtime.Code): a group of debug runs that share a context.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugGroup : RunGroup
{
  public DebugGroup(Code code) : base(code) { }

  public DebugGroup(Code code, DebugContext context) : base(code, context) { }
}
