/*
 * Runs a script whose ForEach lambdas have compound-assignment bodies through the debug tracer. It
 * then compiles the traced text against the running runtime's assemblies and expects no errors.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn;

namespace RoslynLanguage.Tests;

// Lambdas in a script rewritten for debugging, where each line is traced.
public class LambdaTraceTests
{
  [Fact]
  public void TracedLambdaWithAnAssignmentBodyCompilesForAVoidDelegate()
  {
    // One lambda has a bare parameter and one a parenthesised parameter. ForEach takes an
    // Action<int>, so each traced body must still fit a void delegate.
    var code = new TestCSharp().CreateCode("using System;\nusing System.Collections.Generic;\nint sum = 0;\nnew List<int> { 1, 2, 3 }.ForEach(x => sum += x);\nnew List<int> { 4 }.ForEach((x) => sum += x);\n");

    var traced = CSharpCodeTracerTransformer.Transform(new BuildOptions(BuildKind.Debug), code, LanguageVersion.Latest, code.Text.ToString());

    // TRUSTED_PLATFORM_ASSEMBLIES lists the runtime's assemblies, separated by the platform path
    // separator, and serves as the full reference set.
    var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator).Select(p => MetadataReference.CreateFromFile(p));
    var compilation = CSharpCompilation.Create("traced", new[] { CSharpSyntaxTree.ParseText(traced.ToString()) }, references, new CSharpCompilationOptions(OutputKind.ConsoleApplication));
    Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
  }
}
