// Stand-in for the host scripting core (Rhino.Runtime.Code): what a line of an execution trace shows: plain text, the
// exception, a link to a source position (a path), or the caret under a source line (none is made in the stand-in).

namespace Rhino.Runtime.Code.Execution;

public enum ExecuteTraceLineKind
{
  Text,
  Exception,
  Path,
  Caret,
}
