/*
 * Severity levels for AI diagnostics, numbered 0 for Hidden up to 3 for Error in declaration
 * order.
 */
namespace Grasshopper2.Components.Descriptive;

public enum AiDiagnosticSeverity
{
  Hidden,
  Info,
  Warning,
  Error
}
