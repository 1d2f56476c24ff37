/*
 * Checks that a script built from parameter specs exposes those parameters, and that its cached
 * code, created by the script's language, runs with them. A test language whose code doubles its
 * one input is registered in the static constructor, before any test here runs. Script and
 * language share s_langId, which is how the script reaches that language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;

namespace RhinoCodePlatformGH.Tests;

public class ScriptTests
{
  static readonly LanguageIdentity s_langId = new LanguageIdentity("Doubler", "tests.gh.doubler", new Version(1, 0));

  static ScriptTests() => RhinoCode.Languages.Register(new DoublerLanguage());

  [Fact]
  public void ScriptParamsFromSpecsReachTheCode()
  {
    var script = new SpecScript(
      new[] { new ScriptParamSpec("x", new ParamType(typeof(double)), "X", "Value to double", ScriptParamAccess.List) },
      new[] { new ScriptParamSpec("a", new ParamType(typeof(double))) })
    { Title = "double.dbl", Text = "a = 2 * x" };

    var input = Assert.Single(script.Inputs);
    // The spec's pretty name X and List access are kept as given.
    Assert.Equal(("x", typeof(double), "X", ScriptParamAccess.List), (input.Name, input.ValueType.Type, input.PrettyName, input.Access));
    var output = Assert.Single(script.Outputs);
    // The output spec gives no access, so ToParam sets it to Item.
    Assert.Equal(("a", ScriptParamAccess.Item), (output.Name, output.Access));

    // the script's code is created by its language and carries the script's text, title and params
    Assert.True(script.TryCacheCode(new Uri("memory:///component/"), out var code, out var diagnosis), diagnosis?.FirstOrDefault()?.Message);
    Assert.IsType<DoublerCode>(code);
    // The title and text must be copied from the script onto the code.
    Assert.Equal(("double.dbl", "a = 2 * x"), (code.Title, (string)code.Text));

    var context = new RunContext();
    context.Inputs.Set("x", 21.0);
    // With x = 21.0, DoublerCode.Execute sets a to 2 * 21.0 = 42.0.
    code.Run(context);
    Assert.True(context.Outputs.TryGet("a", out var a));
    Assert.Equal(42.0, a);
  }

  sealed class SpecScript : Script
  {
    public SpecScript(IEnumerable<ScriptParamSpec> inputs, IEnumerable<ScriptParamSpec> outputs)
      : base(s_langId)
    {
      Inputs = inputs.Select(ToParam);
      Outputs = outputs.Select(ToParam);
    }

    /// <summary>
    /// A null Access in the spec becomes Item.
    /// </summary>
    static ScriptParam ToParam(ScriptParamSpec spec)
      => new ScriptParam(spec.Name, spec.ValueType, spec.PrettyName, spec.Description, spec.Access ?? ScriptParamAccess.Item);
  }

  sealed class DoublerLanguage : Language<DoublerCode>
  {
    public override LanguageIdentity Id => s_langId;
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = Array.Empty<ILanguageSpecifier>();
    public override DoublerCode CreateCode() => new DoublerCode(this);
    public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
    public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();
  }

  // Sets its only output to twice its only input.
  sealed class DoublerCode : Code
  {
    public DoublerCode(ILanguage language) : base(language) { }

    protected override void Execute(RunContext context)
    {
      // Single throws unless the code has exactly one input and one output, so this code only
      // suits one-in, one-out scripts.
      context.Inputs.TryGet(Inputs.Single(), out var x);
      context.Outputs.Set(Outputs.Single(), 2 * (double)x);
    }
  }
}
