/*
 * Checks two script behaviours in the node editor: converting a C# script to a script instance
 * keeps an expression-bodied local function as a private method, and an IronPython 2 component
 * whose comment contains the word print still runs and outputs its input.
 */
using System.Linq;
using Grasshopper2.Parameters.Standard;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH2;
using ScriptComponents.Components;

namespace RhinoCodePlatformTests;

public class Grasshopper2ScriptTests
{
  [Fact]
  public void CSharpLocalFunctionWithAnExpressionBodyBecomesAMethodOfTheScriptInstance()
  {
    var script = new Grasshopper2Script("int Twice(int v) => 2 * v;\nA = Twice(3);\n") { LanguageSpec = LanguageSpec.CSharp };
    script.ConvertToScriptInstance(false, false);
    Assert.Contains("private int Twice(int v) => 2 * v;", script.Text);
  }

  // The word print in a comment of a script that calls print().
  [Fact]
  public void IronPython2ScriptWithPrintInACommentRuns()
  {
    var doc = Solve.NewDocument();
    var x = new NumberParameter();
    x.Set(2.5);
    var component = (BaseScriptComponent)IronPython2Component.Create("Add", "A = X  # print the sum\nprint(A)\n");
    doc.Objects.Add(x);
    doc.Objects.Add(component);
    Grasshopper2.Parameters.Connections.Connect(x, component.Parameters.Input(0));
    Solve.Run(doc);
    Assert.Empty(component.Errors());
    // Output 0 holds printed text, so A is read from output 1.
    Assert.Equal(2.5, Assert.Single(component.Out(1)));
  }
}
