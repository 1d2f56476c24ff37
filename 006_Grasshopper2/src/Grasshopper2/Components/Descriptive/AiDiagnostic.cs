namespace Grasshopper2.Components.Descriptive;

/// <summary>
/// A diagnostic emitted by the AI script compiler, with its severity, id, message and position.
/// </summary>
public sealed class AiDiagnostic
{
  /// <summary>
  /// Line and column are stored as given, with no range checks.
  /// </summary>
  public AiDiagnostic(AiDiagnosticSeverity severity, string id, string message, int line, int column)
  {
    Severity = severity;
    Id = id;
    Message = message;
    Line = line;
    Column = column;
  }

  public AiDiagnosticSeverity Severity { get; }
  public string Id { get; }
  public string Message { get; }
  public int Line { get; }
  public int Column { get; }
}
