// Stand-in for the host scripting core (Rhino.Runtime.Code): the host's standard output and error streams.

namespace Rhino.Runtime.Code.Execution;

public static class PlatformStream
{
  public static Stream CreateOutput() => Console.OpenStandardOutput();
  public static Stream CreateError() => Console.OpenStandardError();
}
