// Stand-in for the host scripting core (Rhino.Runtime.Code): why a run pauses (the message the host shows while it waits).

namespace Rhino.Runtime.Code.Platform;

public sealed class PauseContext
{
  public PauseContext(string message) { Message = message ?? string.Empty; }
  public string Message { get; }
}
