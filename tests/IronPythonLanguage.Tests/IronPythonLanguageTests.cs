using System;
using System.Collections.Generic;
using System.IO;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;

namespace IronPythonLanguage.Tests;

// The IronPython language as a host binds it (like the platform's own Python 2 language).
sealed class TestPython2 : IronPython<TestPython2Code>
{
  public const string RuntimeIdentifier = "py27-tests";

  // The first language of a test run deploys its runtime (the standard library, stdlib.zip) anew.
  static TestPython2()
  {
    var directory = Path.Combine(RhinoCode.Directory, RuntimeIdentifier);
    if (Directory.Exists(directory))
      Directory.Delete(directory, true);
  }

  TestPython2() : base("IronPython", "teltera.ironpython.python") { }

  /// <summary>A language whose runtime is not deployed yet asks first: answered yes, as the registry does.</summary>
  public static TestPython2 Start()
  {
    var language = new TestPython2();
    if (language.Status.Query is QueryYesNo query)
      query.Answered(new QueryChoiceYesNo(true));
    return language;
  }

  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = Array.Empty<ILanguageSpecifier>();
  public override TestPython2Code CreateCode() => new TestPython2Code(this);
  protected override string CreateRuntimeId(int major, int minor, int patch) => RuntimeIdentifier;
}

sealed class TestPython2Code : IronPythonCode
{
  public TestPython2Code(TestPython2 lang) : base(lang, string.Empty, false) { }
}

public class IronPythonLanguageTests
{
  [Fact]
  public void ScriptRunsThroughTheLanguage()
  {
    var language = TestPython2.Start();
    Assert.True(language.Status.IsReady, language.Status.Message);

    var code = language.CreateCode("b = [x * a for x in range(4)]\nprint(sum(b))\n");
    code.Inputs.Add("a");
    code.Outputs.Add("b");
    var output = new MemoryStream();
    var context = new RunContext { OutputStream = output };
    context.Inputs["a"] = 7;

    code.Run(context);

    Assert.Equal("42", System.Text.Encoding.UTF8.GetString(output.ToArray()).Trim());
    Assert.True(context.Outputs.TryGet("b", out object b));
    Assert.Equal(new object[] { 0, 7, 14, 21 }, (IEnumerable<object>)b);
  }

  // With exclusive streams a future import is put before the script: a syntax error is still
  // reported at the script's own line.
  [Fact]
  public void SyntaxErrorPointsAtTheScriptLine()
  {
    var code = TestPython2.Start().CreateCode("a = 1\nb = a +\n");

    var error = Assert.Throws<CompileException>(() => code.Run(new RunContext { ExclusiveStreams = true }));

    var diagnostic = Assert.Single(error.Diagnosis);
    Assert.Equal("IPYC02", diagnostic.Id);
    Assert.Equal(2, diagnostic.Reference.Position.LineNumber);
  }
}
