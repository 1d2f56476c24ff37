// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a script exits, with its exit code.

namespace Rhino.Runtime.Code.Execution;

public class ExitException : ExecuteException
{
  public ExitException(int exitCode, string message) : base(message) { ExitCode = exitCode; }
  public ExitException(int exitCode, string message, ExecuteTrace trace) : base(message, trace) { ExitCode = exitCode; }

  public int ExitCode { get; }
}
