// Stand-in for the host scripting core (Rhino.Runtime.Code): a message about a code (error, warning...).

namespace Rhino.Runtime.Code.Diagnostics;

public class Diagnostic
{
  public Diagnostic(DiagnosticSeverity severity, string message) : this(string.Empty, severity, message) { }

  public Diagnostic(string id, DiagnosticSeverity severity, string message) : this(id, severity, message, null) { }

  public Diagnostic(string id, DiagnosticSeverity severity, string message, CodeReference reference)
  {
    Id = id;
    Severity = severity;
    Message = message;
    Reference = reference;
  }

  public CodeReference Reference { get; }
  public bool HasReference => Reference is not null;

  /// <summary>Whether <paramref name="options"/> show diagnostics of this severity (a kind not set is shown).</summary>
  public bool Matches(Rhino.Runtime.Code.Languages.DiagnoseOptions options) => Severity switch
  {
    DiagnosticSeverity.Error => options?.Errors ?? true,
    DiagnosticSeverity.Warning => options?.Warnings ?? true,
    DiagnosticSeverity.Info => options?.Infos ?? true,
    _ => options?.Hints ?? true,
  };

  internal Diagnostic WithReference(CodeReference reference) => new Diagnostic(Id, Severity, Message, reference);

  public string Id { get; }
  public DiagnosticSeverity Severity { get; }
  public string Message { get; }

  public override string ToString() => string.IsNullOrEmpty(Id) ? $"{Severity}: {Message}" : $"{Severity} {Id}: {Message}";
}
