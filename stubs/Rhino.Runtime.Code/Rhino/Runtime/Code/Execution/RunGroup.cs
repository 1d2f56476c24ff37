// Stand-in for the host scripting core (Rhino.Runtime.Code): a group of runs that share a context.

namespace Rhino.Runtime.Code.Execution;

public sealed class RunGroup
{
  public RunGroup(bool hasContext, bool isTracing)
  {
    HasContext = hasContext;
    IsTracing = isTracing;
  }

  public bool HasContext { get; }
  public bool IsTracing { get; }
}
