// Stand-in for the host scripting core (Rhino.Runtime.Code): queries over breakpoints.

namespace Rhino.Runtime.Code.Execution.Debugging;

public static class DebugBreakpointExtensions
{
  /// <summary>The breakpoints at lines of <paramref name="code"/>'s storage.</summary>
  public static IEnumerable<CodeReferenceBreakpoint> WhereReferences(this IEnumerable<DebugBreakpoint> breakpoints, ICode code)
    => breakpoints.OfType<CodeReferenceBreakpoint>().Where(b => b.Breaks(code)).ToArray();
}
