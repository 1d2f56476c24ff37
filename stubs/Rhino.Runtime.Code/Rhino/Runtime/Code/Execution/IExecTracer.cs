// Stand-in for the host scripting core (Rhino.Runtime.Code): receives the frames of a traced run.

namespace Rhino.Runtime.Code.Execution;

public interface IExecTracer
{
  bool CanTrace { get; }
  void Trace(ExecFrame frame);
}
