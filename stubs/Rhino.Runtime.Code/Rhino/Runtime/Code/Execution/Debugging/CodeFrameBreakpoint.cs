// Stand-in for the host scripting core (Rhino.Runtime.Code): a breakpoint on entering a frame (a function) of a code.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class CodeFrameBreakpoint : DebugBreakpoint
{
  public CodeFrameBreakpoint(Uri uri, ExecFrameId frameId, bool isActive = true) : base(isActive)
  {
    Uri = uri;
    FrameId = frameId;
  }

  public Uri Uri { get; }
  public ExecFrameId FrameId { get; }

  public override bool Breaks(ICode code) => code is not null && Uri == code.Uri;
}
