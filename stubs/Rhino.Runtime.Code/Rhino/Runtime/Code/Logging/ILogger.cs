// Stand-in for the host scripting core (Rhino.Runtime.Code): the logger interface.

namespace Rhino.Runtime.Code.Logging;

public interface ILogger
{
  void Trace(string message);
  void Debug(string message);
  void Info(string message);
  void Warn(string message);
  void Error(string message);
}
