// Stand-in for the host scripting core (Rhino.Runtime.Code): how a run reuses cached builds.

namespace Rhino.Runtime.Code.Execution;

public enum CachePolicy
{
  /// <summary>Reuse nothing.</summary>
  None,
  /// <summary>Reuse a build of identical text, location and libraries.</summary>
  WhenIdentical,
  /// <summary>Reuse a build only with the runtime scope it was built in.</summary>
  RequireMatchingScope,
  /// <summary>Reuse any valid build.</summary>
  All,
}
