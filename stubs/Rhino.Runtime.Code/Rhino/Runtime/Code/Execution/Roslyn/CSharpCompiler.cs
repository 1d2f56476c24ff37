// Stand-in for the host scripting core (Rhino.Runtime.Code): the host's C# compiler; a plain stand-in: it compiles nothing and answers a diagnosis saying so.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Execution.Roslyn;

public static class CSharpCompiler
{
  public static CompileAssemblyInfoBuilder CreateAssemblyInfoBuilder(Guid id, string outputName, Version version, TargetFramework framework, Guid sourceId)
    => new CompileAssemblyInfoBuilder(outputName, version, sourceId);

  public static bool TryCompile(CSharpCompileRequest request, out byte[] data, out Diagnosis diagnosis)
  {
    data = null;
    diagnosis = new Diagnosis(new Diagnostic("RC0001", DiagnosticSeverity.Error, "The host's C# compiler is not part of the scripting core stand-in"));
    return false;
  }
}
