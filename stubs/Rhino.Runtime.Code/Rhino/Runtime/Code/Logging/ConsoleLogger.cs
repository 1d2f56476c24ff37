// Stand-in for the host scripting core (Rhino.Runtime.Code): a log that also writes the messages of its level and
// above to the console (errors to the error stream).

namespace Rhino.Runtime.Code.Logging;

public class ConsoleLogger : Logger
{
  public LogLevel Level { get; set; } = LogLevel.Info;

  protected override void Write(LogLevel level, string message)
  {
    base.Write(level, message);
    if (level < Level)
      return;
    (level >= LogLevel.Error ? Console.Error : Console.Out).WriteLine(message);
  }
}
