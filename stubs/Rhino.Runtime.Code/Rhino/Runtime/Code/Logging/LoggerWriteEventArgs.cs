// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of a written log message.

namespace Rhino.Runtime.Code.Logging;

public sealed class LoggerWriteEventArgs : EventArgs
{
  public LoggerWriteEventArgs(LogLevel level, string message)
  {
    Level = level;
    Message = message;
    FormattedMessage = $"{level} {message}";
  }

  public LogLevel Level { get; }
  public string Message { get; }
  public string FormattedMessage { get; }
}
