// Stand-in for the host scripting core (Rhino.Runtime.Code): a breakpoint, active or not.

namespace Rhino.Runtime.Code.Execution.Debugging;

public abstract class DebugBreakpoint
{
  protected DebugBreakpoint(bool isActive) { IsActive = isActive; }

  public bool IsActive { get; internal set; }

  /// <summary>The breakpoint stops in <paramref name="code"/>.</summary>
  public abstract bool Breaks(ICode code);
}
