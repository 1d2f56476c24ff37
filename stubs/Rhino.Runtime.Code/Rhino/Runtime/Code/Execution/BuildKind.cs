// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of build and run.

namespace Rhino.Runtime.Code.Execution;

public enum BuildKind
{
  Run = 0,
  Debug = 1,
  Profile = 2,
  /// <summary>A plain run without debugging (as <see cref="Run"/>).</summary>
  Release = 3,
  /// <summary>A run that restores the packages of a code.</summary>
  Restore = 4,
}
