// Stand-in for the host scripting core (Rhino.Runtime.Code): reports the progress of runs in a context.

namespace Rhino.Runtime.Code.Execution;

public class ContextProgressReporter : ProgressReporter
{
  public ContextProgressReporter() : base(false) { }
}
