using System;
using System.Diagnostics;

namespace SolbeLor
{
  /// <summary>
  /// The service's event log: each line is kept in memory (GetEventLogs hands them out, the log
  /// upload exports them) and written to the trace listeners. Lines carry the caller last set.
  /// </summary>
  static class Log
  {
    static readonly EventLogCollection m_lines = new EventLogCollection();

    public static CallerId CallerId { get; set; }

    public static EventLogCollection Lines
    {
      get
      {
        lock (m_lines)
        {
          var copy = new EventLogCollection();
          copy.AddRange(m_lines);
          return copy;
        }
      }
    }

    public static void Debug(string format, params object[] args) => Write(LogLevel.Debug, format, args);
    public static void Success(string format, params object[] args) => Write(LogLevel.Success, format, args);
    public static void Warning(string format, params object[] args) => Write(LogLevel.Warning, format, args);
    public static void Error(string format, params object[] args) => Write(LogLevel.Error, format, args);

    public static void Exception(Exception exception, string format = "", params object[] args)
    {
      Write(LogLevel.Exception, format + (string.IsNullOrEmpty(format) ? "" : "\r\n") + exception, args);
    }

    /// <summary>
    /// A message without arguments is kept as it is, so braces in it need no escaping.
    /// </summary>
    static void Write(LogLevel level, string format, object[] args)
    {
      var message = args == null || args.Length == 0 ? format : string.Format(format, args);
      var caller = CallerId;
      var line = new EventLogLine
      {
        UtcDate = DateTime.UtcNow,
        LogLevel = level,
        Message = message,
        ServiceVersion = Program.TelteRaUpdateVersion,
        UserId = caller?.UserId ?? Guid.Empty,
        UserEmail = caller?.UserEmail,
      };
      lock (m_lines)
        m_lines.Add(line);
      Trace.WriteLine(message, Program.EventLogSource + " " + level);
    }
  }
}
