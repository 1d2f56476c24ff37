// Stand-in for the host scripting core (Rhino.Runtime.Code): a progress report (value and message).

namespace Rhino.Runtime.Code;

public sealed class ProgressReport
{
  /// <summary>A report of <paramref name="message"/> at <paramref name="percent"/> percent.</summary>
  public ProgressReport(string message, int percent) : this(percent / 100f, message) { }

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
