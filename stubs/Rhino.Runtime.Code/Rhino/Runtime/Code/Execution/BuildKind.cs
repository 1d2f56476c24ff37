// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of build and run.

namespace Rhino.Runtime.Code.Execution;

public enum BuildKind
{
  Run = 0,
  Debug = 1,
  Profile = 2,
}
