// Stand-in for the host scripting core (Rhino.Runtime.Code): the host's Visual Basic compiler; a plain stand-in: it compiles nothing and answers a diagnosis saying so.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Execution.Roslyn;

public static class VBCompiler
{
  public static bool TryCompile(VBCompileRequest request, out byte[] data, out Diagnosis diagnosis)
  {
    data = null;
    diagnosis = new Diagnosis(new Diagnostic("RC0002", DiagnosticSeverity.Error, "The host's Visual Basic compiler is not part of the scripting core stand-in"));
    return false;
  }
}
