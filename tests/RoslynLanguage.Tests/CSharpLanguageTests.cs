using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;

namespace RoslynLanguage.Tests;

// The C# language as a host binds it (like the platform's own C# language): the .NET reference
// assemblies come from the user's packages folder, here the SDK's packs folder.
sealed class TestCSharp : CSharp<TestCSharpCode>
{
  static TestCSharp()
  {
    var dotnetRoot = Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", ".."));
    Environment.SetEnvironmentVariable("NUGET_PACKAGES", Path.Combine(dotnetRoot, "packs"));
  }

  public TestCSharp() : base("csharp", "teltera.roslyn.csharp") { }

  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = Array.Empty<ILanguageSpecifier>();
  public override TestCSharpCode CreateCode() => new TestCSharpCode(this);

  protected override RuntimePackage GetNETCoreFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetWindowsDesktopFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetNETFrameworkFallbackPackage(TargetFramework f) => null;
}

sealed class TestCSharpCode : CSharpCode
{
  public TestCSharpCode(TestCSharp lang) : base(lang, lang.CSharpVersion, "// #! csharp\nusing System;\n", false) { }

  protected override AssemblyLoadContext GetHostLoadContext() => AssemblyLoadContext.Default;
}

public class CSharpLanguageTests
{
  [Fact]
  public void ScriptIsBuiltAndRunThroughTheLanguage()
  {
    var code = new TestCSharp().CreateCode("using System;\nint a = 6;\nConsole.WriteLine(a * 7);\nb = a + 1;\n");
    code.Outputs.Add("b");
    var output = new MemoryStream();
    var context = new RunContext { OutputStream = output };

    code.Run(context);

    Assert.Equal("42", System.Text.Encoding.UTF8.GetString(output.ToArray()).Trim());
    Assert.True(context.Outputs.TryGet("b", out int b));
    Assert.Equal(7, b);
  }

  // A debug build traces the script's lines before the script is wrapped, and runs as a plain build does.
  [Fact]
  public void ScriptIsBuiltAndRunForDebugging()
  {
    var code = new TestCSharp().CreateCode("using System;\nint a = 6;\nConsole.WriteLine(a * 7);\n");
    var output = new MemoryStream();

    code.Run(new Rhino.Runtime.Code.Execution.Debugging.DebugContext(false, false) { OutputStream = output });

    Assert.Equal("42", System.Text.Encoding.UTF8.GetString(output.ToArray()).Trim());
  }

  // The compiler sees the script wrapped in a generated class: its errors are mapped back to the script's lines.
  [Fact]
  public void CompileErrorPointsAtTheScriptLine()
  {
    var code = new TestCSharp().CreateCode("using System;\nint a = 6;\nint b = c;\n");

    var error = Assert.Throws<CompileException>(() => code.Run(new RunContext()));

    var diagnostic = Assert.Single(error.Diagnosis, d => d.Severity == DiagnosticSeverity.Error);
    Assert.Equal("CS0103", diagnostic.Id);
    Assert.Equal(3, diagnostic.Reference.Position.LineNumber);
  }

  [Fact]
  public void RunTimeErrorKeepsItsMessageAndScriptLine()
  {
    var code = new TestCSharp().CreateCode("using System;\nint a = 0;\nint b = 6 / a;\n");

    var error = Assert.Throws<ExecuteException>(() => code.Run(new RunContext()));

    Assert.Contains("divide by zero", error.Message);
    Assert.Equal(3, error.Position.LineNumber);
  }
}
