// Stand-in for the host scripting core (Rhino.Runtime.Code): the core's log, kept in memory so that it can be read back.

namespace Rhino.Runtime.Code.Logging;

public class Logger : ILogger
{
  readonly object m_lock = new object();
  readonly StringBuilder m_text = new StringBuilder();

  public event EventHandler<LoggerWriteEventArgs> MessageLogged;

  /// <summary>Every message written so far, one formatted line each.</summary>
  public string Text
  {
    get { lock (m_lock) return m_text.ToString(); }
  }

  public void Trace(string message) => Write(LogLevel.Trace, message);
  public void Debug(string message) => Write(LogLevel.Debug, message);
  public void Info(string message) => Write(LogLevel.Info, message);
  public void Warn(string message) => Write(LogLevel.Warn, message);
  public void Error(string message) => Write(LogLevel.Error, message);
  public void Critical(string message) => Write(LogLevel.Critical, message);

  protected virtual void Write(LogLevel level, string message)
  {
    var args = new LoggerWriteEventArgs(level, message);
    lock (m_lock) m_text.AppendLine(args.FormattedMessage);
    MessageLogged?.Invoke(this, args);
  }
}
