/*
 * An exception that carries a Context string beside its message; the format overload runs
 * string.Format, then delegates.
 */
using System;

namespace Grasshopper.Diagnostics
{
  public class LoggedException : Exception
  {
    public LoggedException(string context, string format, params object[] arguments)
      : this(context, string.Format(format, arguments))
    {
    }

    public LoggedException(string context, string message)
      : base(message)
    {
      Context = context;
    }

    public string Context { get; }
  }
}
