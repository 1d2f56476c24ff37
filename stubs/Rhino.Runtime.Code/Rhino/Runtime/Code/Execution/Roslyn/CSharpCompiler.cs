// Stand-in for the host scripting core (Rhino.Runtime.Code): the host's C# compiler: compiles the request's sources with Roslyn into an assembly image (with an embedded PDB, so run-time errors carry script lines).
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Execution.Roslyn;

public static class CSharpCompiler
{
  public static CompileAssemblyInfoBuilder CreateAssemblyInfoBuilder(Guid id, string outputName, Version version, TargetFramework framework, Guid sourceId)
    => new CompileAssemblyInfoBuilder(outputName, version, sourceId);

  public static bool TryCompile(CSharpCompileRequest request, out byte[] data, out Diagnosis diagnosis)
  {
    var parseOptions = new CSharpParseOptions((LanguageVersion)request.LanguageVersion,
      preprocessorSymbols: request.Context.CompileGuards.Select(g => g.Identifier));
    var trees = request.Sources.Select(s => CSharpSyntaxTree.ParseText(s.Text, parseOptions, s.Path, Encoding.UTF8));
    var references = request.References.Where(r => r.PathExists).Select(r => MetadataReference.CreateFromFile(r.Path));
    var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
      optimizationLevel: request.Optimize ? OptimizationLevel.Release : OptimizationLevel.Debug,
      allowUnsafe: request.AllowUnsafe);
    var compilation = CSharpCompilation.Create(request.OutputName, trees, references, options);

    using var stream = new MemoryStream();
    var resources = (request.Resources ?? new Dictionary<string, byte[]>())
      .Select(r => new ResourceDescription(r.Key, () => new MemoryStream(r.Value), isPublic: true));
    var result = compilation.Emit(stream, manifestResources: resources, options: new Microsoft.CodeAnalysis.Emit.EmitOptions(debugInformationFormat: Microsoft.CodeAnalysis.Emit.DebugInformationFormat.Embedded));
    data = result.Success ? stream.ToArray() : null;
    diagnosis = new Diagnosis(result.Diagnostics
      .Where(d => d.Severity != Microsoft.CodeAnalysis.DiagnosticSeverity.Hidden)
      .Select(ToDiagnostic));
    return result.Success;
  }

  /// <summary>The compiled assembly; throws a <see cref="CompileException"/> with the errors when it does not compile.</summary>
  public static byte[] Compile(CSharpCompileRequest request)
    => TryCompile(request, out var data, out var diagnosis)
      ? data
      : throw new CompileException(new Diagnosis(diagnosis.Where(d => d.Severity == Diagnostics.DiagnosticSeverity.Error)));

  static Diagnostics.Diagnostic ToDiagnostic(Microsoft.CodeAnalysis.Diagnostic d)
  {
    var span = d.Location.GetLineSpan();
    var reference = d.Location.IsInSource && Uri.TryCreate(span.Path, UriKind.RelativeOrAbsolute, out var uri)
      ? new CodeReference(uri, span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1)
      : null;
    var severity = d.Severity switch
    {
      Microsoft.CodeAnalysis.DiagnosticSeverity.Error => Diagnostics.DiagnosticSeverity.Error,
      Microsoft.CodeAnalysis.DiagnosticSeverity.Warning => Diagnostics.DiagnosticSeverity.Warning,
      _ => Diagnostics.DiagnosticSeverity.Info,
    };
    return new Diagnostics.Diagnostic(d.Id, severity, d.GetMessage(), reference);
  }
}
