// Stand-in for the host scripting core (Rhino.Runtime.Code): log levels.

namespace Rhino.Runtime.Code.Logging;

public enum LogLevel
{
  Trace,
  Debug,
  Info,
  Warn,
  Error,
  Critical,
}
