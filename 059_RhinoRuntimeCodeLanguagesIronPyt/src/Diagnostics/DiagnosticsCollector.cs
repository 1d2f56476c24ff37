/*
 * Gathers errors and warnings reported by the scripting host while it compiles a source. Each
 * report becomes a Diagnostic pointing at the URI given at construction. Diagnostics build up in
 * the order they are reported and are read back by enumerating the collector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.IronPython2.Diagnostics;
internal class DiagnosticsCollector : ErrorListener, IEnumerable<Diagnostic>
{
  public const string COMPILE_ERROR_ID = "IPYC01";
  public const string SYNTAX_ERROR_ID = "IPYC02";

  private readonly Uri _uri;
  private readonly List<Diagnostic> _diags = new List<Diagnostic>();

  public DiagnosticsCollector(Uri uri)
  {
    _uri = uri;
  }

  public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
  {
    Diagnostic? diag = null;
    // Only the start of the span is kept, so each diagnostic points at a single position.
    var pos = new TextPosition(span.Start.Line, span.Start.Column);
    switch(severity)
    {
      case Severity.FatalError:
      case Severity.Error:
        // FatalError and Error both map to Error. The numeric error code becomes the id as text,
        // so 5 becomes "5".
        diag = new Diagnostic(errorCode.ToString(), DiagnosticSeverity.Error, message, new CodeReference(_uri, pos));
        break;
      case Severity.Warning:
        diag = new Diagnostic(errorCode.ToString(), DiagnosticSeverity.Warning, message, new CodeReference(_uri, pos));
        break;
      // Ignored and unknown severities leave diag null, so nothing is recorded.
      case Severity.Ignore:
      default:
        break;
    }
    if (diag is null) return;
    _diags.Add(diag);
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  public IEnumerator<Diagnostic> GetEnumerator()
  {
    return _diags.GetEnumerator();
  }
}
