// Stand-in for the host scripting core (Rhino.Runtime.Code): a thread of a debugged run.

namespace Rhino.Runtime.Code.Execution.Debugging;

public sealed class DebugThread
{
  public ExecFrame CurrentFrame { get; internal set; } = ExecFrame.OnLine(new ContextIdentity(Guid.Empty), 0, ExecFrameId.Empty, CodeReference.Empty, null);
}
