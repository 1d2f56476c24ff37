// Stand-in for the host scripting core (Rhino.Runtime.Code): the debugger state of a code.

namespace Rhino.Runtime.Code.Execution.Debugging;

public sealed class DebugControls
{
  public DebugResults Results { get; } = new DebugResults();
}
