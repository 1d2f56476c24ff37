// Stand-in for the host scripting core (Rhino.Runtime.Code): events of a traced run.

namespace Rhino.Runtime.Code.Execution;

public enum ExecEvent
{
  CallStart,
  CallCheck,
  CallEnd,
  Exception,
  ExceptionHandling,
}
