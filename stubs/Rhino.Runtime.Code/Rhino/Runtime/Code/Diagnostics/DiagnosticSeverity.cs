// Stand-in for the host scripting core (Rhino.Runtime.Code): severities of a diagnostic.

namespace Rhino.Runtime.Code.Diagnostics;

public enum DiagnosticSeverity
{
  Hidden,
  Info,
  Warning,
  Error,
}
