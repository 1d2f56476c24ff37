// Stand-in for the host scripting core (Rhino.Runtime.Code): a progress report (value and message).

namespace Rhino.Runtime.Code;

public sealed class ProgressReport
{
  public ProgressReport(float value, string message)
  {
    Value = value;
    Message = message;
  }

  public float Value { get; }
  public string Message { get; }
  public bool IsComplete => Value >= 1f;

  public static ProgressReport Complete { get; } = new ProgressReport(1f, string.Empty);
}
