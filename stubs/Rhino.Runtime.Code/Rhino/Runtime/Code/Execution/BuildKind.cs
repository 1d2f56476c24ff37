// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of build and run.

namespace Rhino.Runtime.Code.Execution;

public enum BuildKind
{
  None = -1,
  Run = 0,
  Debug = 1,
  Profile = 2,
  Executable = 3,
  Library = 4,
  Disabled = 5,
  Release = 6,
}
