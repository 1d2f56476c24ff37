// Stand-in for the host scripting core (Rhino.Runtime.Code): a thread the debugger reports, with the frames it went through.

namespace Rhino.Runtime.Code.Execution;

public class ExecThread
{
  public static ExecThread Empty { get; } = new ExecThread(ExecThreadId.Empty, new ExecFrameStack(new[] { ExecFrame.Empty }, ExecFrameStackState.Completed));

  public ExecThread(ExecThreadId id, ExecFrameStack frames)
  {
    Id = id;
    Frames = frames;
  }

  public ExecThreadId Id { get; }

  /// <summary>The frames, the current (innermost) one last.</summary>
  public ExecFrameStack Frames { get; }

  public ExecFrame CurrentFrame => Frames.Length > 0 ? Frames[Frames.Length - 1] : ExecFrame.Empty;
}
