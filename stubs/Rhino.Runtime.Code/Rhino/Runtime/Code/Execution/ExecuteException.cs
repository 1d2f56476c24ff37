// Stand-in for the host scripting core (Rhino.Runtime.Code): an error raised while a code ran.

namespace Rhino.Runtime.Code.Execution;

using Rhino.Runtime.Code.Text;

public class ExecuteException : Exception
{
  public ExecuteException(string message) : base(message) { }
  public ExecuteException(string message, Exception innerException) : base(message, innerException) { }
  // (An error raised without a trace has the empty trace: callers such as the editor's console count its lines.)
  public ExecuteException(string message, ExecuteTrace trace) : base(message) { Trace = trace; }
  public ExecuteException(string message, ExecuteTrace trace, Exception innerException) : base(message, innerException) { Trace = trace; }

  public ExecuteTrace Trace { get; } = ExecuteTrace.Empty;

  /// <summary>Where in the code's text the error was raised (none without a trace).</summary>
  public TextPosition Position => Trace?.Reference?.Position ?? TextPosition.None;
}
