// Stand-in for the host scripting core (Rhino.Runtime.Code): the frames a debugged thread went through, the current (innermost) one last, and how they ended.

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecFrameStack : IEnumerable<ExecFrame>
{
  readonly ExecFrame[] m_frames;

  public ExecFrameStack(IEnumerable<ExecFrame> frames, ExecFrameStackState state)
  {
    m_frames = frames.ToArray();
    State = state;
  }

  public ExecFrameStackState State { get; }
  public int Length => m_frames.Length;
  public ExecFrame this[int index] => m_frames[index];

  public IEnumerator<ExecFrame> GetEnumerator() => ((IEnumerable<ExecFrame>)m_frames).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
