using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;

namespace RoslynLanguage.Tests;

// Scripts and libraries as the C# language rewrites them before compiling.
public class ScriptTransformTests
{
  // A reference to a missing file is refused without spoiling the editor support's later reference edits.
  [Fact]
  public void ReferenceToAMissingFileLeavesLaterReferencesWorking()
  {
    var code = new TestCSharp().CreateCode("using System;\n");
    code.BeginSupport();
    Assert.NotNull(code.Workspace);

    Assert.ThrowsAny<IOException>(() => code.References.Add(CompileReference.FromPath(Path.Combine(Path.GetTempPath(), "missing-reference.dll"))));
    code.References.Add(CompileReference.FromAssembly(typeof(System.Xml.XmlDocument)));

    code.EndSupport();
  }

  // The trace (debug build) rewrite of a class with an arrow-bodied constructor is valid C#.
  [Fact]
  public void TracedArrowBodiedConstructorParses()
  {
    var code = new TestCSharp().CreateCode("var a = new A(42);\nclass A\n{\n  public int V;\n  public A(int v) => V = v;\n}\n");

    var traced = CSharpCodeTracerTransformer.Transform(new BuildOptions(BuildKind.Debug), code, LanguageVersion.Latest, code.Text.ToString());

    Assert.Empty(CSharpSyntaxTree.ParseText(traced.ToString()).GetDiagnostics());
  }

  // A debug build of a source library disables its reference lines, as a run build does.
  [Fact]
  public void DebugBuildOfASourceLibraryDisablesItsReferenceLines()
  {
    var language = new TestCSharp();
    var library = (CSharpSourceLibrary)language.CreateLibrary("lib");
    library.Add(language.CreateCode("#r \"System.Xml.dll\"\npublic class A { }\n"));

    var source = library.GetSources(new LibraryBuildOptions(BuildKind.Debug)).Single();

    Assert.StartsWith("// #r", source.Text);
  }
}
