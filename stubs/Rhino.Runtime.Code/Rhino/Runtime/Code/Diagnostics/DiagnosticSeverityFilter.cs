// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps the diagnostics of the severities a request asked for.

namespace Rhino.Runtime.Code.Diagnostics;

public sealed class DiagnosticSeverityFilter
{
  readonly DiagnoseOptions m_options;

  public DiagnosticSeverityFilter(DiagnoseOptions options) { m_options = options ?? new DiagnoseOptions(); }

  public bool Matches(Diagnostic diagnostic) => diagnostic.Severity switch
  {
    DiagnosticSeverity.Error => m_options.Errors ?? true,
    DiagnosticSeverity.Warning => m_options.Warnings ?? true,
    DiagnosticSeverity.Info => m_options.Infos ?? false,
    _ => false,
  };
}
