/*
 * Runs script components inside headless node-editor documents. Most tests wire two number
 * parameters holding 2.5 and 4 into a script component, solve the document and expect 6.5 on
 * output A. Others save a document to a .ghz file and open it again, check a compile error, Python
 * 3 script-instance conversion and RunScript signatures, package specs, and the older editor's
 * data constraints. xUnit makes a new instance for each test, so each test gets its own temporary
 * folder, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Environs;
using RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;
using RhinoCodePlatform.PriviZa.Languages.GH2;
using ScriptComponents.Components;

namespace RhinoCodePlatformTests;

/// <summary>One test a job of part 062: the C# script component in a node-editor document.</summary>
public class JobTests : IDisposable
{
  readonly string _dir = Directory.CreateTempSubdirectory("gh2-script-").FullName;
  public void Dispose() => Directory.Delete(_dir, true);

  /// <summary>
  /// With X wired to 2.5 and Y to 4.0, this sets A to 2.5 + 4.0 = 6.5.
  /// </summary>
  const string AddScript = "A = (double)X + (double)Y;";

  /// <summary>A C# script component whose two inputs are wired from number parameters holding 2.5 and 4.</summary>
  internal static Document ScriptDocument(string script, out BaseScriptComponent component)
    => ScriptDocument((BaseScriptComponent)CSharpComponent.Create("Add", script), out component);

  /// <summary>
  /// Adds both parameters and the component to the document, then wires x to input 0 (X) and y to
  /// input 1 (Y); the caller solves the returned document.
  /// </summary>
  static Document ScriptDocument(BaseScriptComponent script, out BaseScriptComponent component)
  {
    var doc = Solve.NewDocument();
    var x = new NumberParameter();
    x.Set(2.5);
    var y = new NumberParameter();
    y.Set(4.0);
    component = script;
    doc.Objects.Add(x);
    doc.Objects.Add(y);
    doc.Objects.Add(component);
    Connections.Connect(x, component.Parameters.Input(0));
    Connections.Connect(y, component.Parameters.Input(1));
    return doc;
  }

  /// <summary>The output of the script's variable A (the console output comes first).</summary>
  static object[] A(BaseScriptComponent component) => component.Out(1);

  [Fact]
  public void CSharpScriptAddsItsTwoWiredInputs()
  {
    var doc = ScriptDocument(AddScript, out var component);
    Solve.Run(doc);
    Assert.Empty(component.Errors());
    Assert.Equal(6.5, Assert.Single(A(component)));
  }

  [Fact]
  public void ScriptComponentSavedToGhzAndOpenedAgainKeepsItsScript()
  {
    var doc = ScriptDocument(AddScript, out var component);
    var file = Path.Combine(_dir, "script.ghz");
    // Saved with its document and reopened with none; the reopened document holds new objects,
    // found again by the component's InstanceId.
    Assert.True(new DocumentIO(doc, false, false).Save(file));

    var io = new DocumentIO(null, false, false);
    Assert.True(io.Open(file));
    var read = io.Document;
    // An opened document does not pass through Solve.NewDocument, so its display is turned off
    // here before solving.
    read.Display.Enabled = false;
    var component2 = Assert.IsType<CSharpComponent>(read.Objects.Find(component.InstanceId));
    // The saved script text must come back unchanged through the IScriptComponent interface.
    Assert.Equal(AddScript, ((IScriptComponent)component2).Text);
    Solve.Run(read);
    Assert.Equal(6.5, Assert.Single(A(component2)));
  }

  [Fact]
  public void IronPython2ScriptInAnOpenedDocumentAddsItsTwoWiredInputs()
  {
    // The Python script adds the inputs without casts; reopening before solving also checks the
    // component is restored as an IronPython2Component.
    var doc = ScriptDocument((BaseScriptComponent)IronPython2Component.Create("Add", "A = X + Y"), out var component);
    var file = Path.Combine(_dir, "script2.ghz");
    Assert.True(new DocumentIO(doc, false, false).Save(file));

    var io = new DocumentIO(null, false, false);
    Assert.True(io.Open(file));
    io.Document.Display.Enabled = false;
    var read = Assert.IsType<IronPython2Component>(io.Document.Objects.Find(component.InstanceId));
    Solve.Run(io.Document);
    Assert.Empty(read.Errors());
    Assert.Equal(6.5, Assert.Single(A(read)));
  }

  [Fact]
  public void ScriptWithAnErrorGivesAnErrorMessageAndNoValue()
  {
    // The trailing "+ ;" does not compile, yet Solve.Run still requires the solution to complete.
    var doc = ScriptDocument("A = (double)X + ;", out var component);
    Solve.Run(doc);
    // The compiler's error is on the component; the output has no value (the slot of its one iteration stays empty).
    Assert.Contains(component.Errors(), e => e.Contains("Invalid expression term ';'"));
    Assert.All(A(component), Assert.Null);
  }

  [Fact]
  public void Python3ScriptAddsItsTwoWiredInputsOnTheMachinesCPython()
  {
    // print('sum', A) gives "sum 6.5" on output 0, beside the value on output 1.
    var doc = ScriptDocument((BaseScriptComponent)Python3Component.Create("Add", "A = X + Y\nprint('sum', A)\n"), out var component);
    Solve.Run(doc);
    Assert.Empty(component.Errors());
    Assert.Equal(6.5, Assert.Single(A(component)));
    Assert.Equal("sum 6.5", Assert.Single(component.Out(0)));
  }

  [Fact]
  public void Python3ScriptWhoseDocstringOpensOnItsOwnLineKeepsItAboveTheScriptInstance()
  {
    // The docstring opens on its own line; after conversion it must stay at the top, and the body
    // must sit below the RunScript definition.
    var script = new Grasshopper2Script("\"\"\"\nAdds X and Y.\n\"\"\"\nA = X + Y\n") { LanguageSpec = LanguageSpec.Python3 };
    script.ConvertToScriptInstance(false, false);
    // Normalising line endings keeps the text checks independent of the platform's newline.
    var text = script.Text.Replace("\r\n", "\n");
    Assert.StartsWith("\"\"\"\nAdds X and Y.\n\"\"\"\n", text);
    Assert.True(text.IndexOf("A = X + Y") > text.IndexOf("def RunScript("), text);
  }

  [Fact]
  public void Python3RunScriptSignatureOfAMarshalledListInputOfIntegersIsAPythonList()
  {
    // An int input with List access; the expected signature annotates it as list[Int32].
    var code = new SourceCode(LanguageSpec.Python3, "def RunScript(self, x):\n    pass\n")
    {
      Inputs = new Param[] { new ScriptParam("x", typeof(int), "x", "", ScriptParamAccess.List) },
    };
    Assert.True(Grasshopper2Script.UpdateRunScriptSignature(code, code.Text, out var xformed, true));
    Assert.Contains("def RunScript(self, x: list[Int32])", xformed);
  }

  [Fact]
  public void YakPackageSpecsOfTheSameTextKeepTheWholeFileFilterAndAreEqual()
  {
    // Name, version and file filter separated by commas; the filter "Pkg.*" must come back whole.
    var spec = new YakPackageSpec("Pkg, 1.2.3, Pkg.*");
    Assert.True(spec.TryGetFilterText(out var filter));
    Assert.Equal("Pkg.*", filter);
    // Equals is called through the PackageSpec overload, so two specs parsed from the same text
    // must compare equal there.
    Assert.True(spec.Equals((PackageSpec)new YakPackageSpec("Pkg, 1.2.3, Pkg.*")));
  }

  [Fact]
  public void Grasshopper1Python3ScriptWithADocstringAndAMarshalledIntegerListConvertsToAScriptInstance()
  {
    var code = new SourceCode(LanguageSpec.Python3, "\"\"\"\nAdds X.\n\"\"\"\nA = sum(x)\n")
    {
      Inputs = new Param[] { new ScriptParam("x", typeof(int), "x", "", ScriptParamAccess.List) },
    };
    // Gets the older editor's Python 3 script-instance transformer and applies it; the result must
    // keep the docstring first and type the list input.
    Assert.True(RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1Script.TryGetScriptInstanceTransformer(LanguageSpec.Python3, false, false, true, Rhino.Runtime.Code.Editing.FormatOptions.Empty, out var transformer));
    Assert.True(transformer.Transform(new BuildContext(), code, code.Text, out var text));
    Assert.StartsWith("\"\"\"\nAdds X.\n\"\"\"\n", text.Replace("\r\n", "\n"));
    Assert.Contains("def RunScript(self, x: list[Int32])", text);
  }

  [Fact]
  public void OlderEditorConstraintsTakeAStringAsOneTextAndAnExtrusionAsABrep()
  {
    // the values come as the script parameters pass them, as objects
    Assert.True(new GH_GooConstraint(new Grasshopper.Kernel.Parameters.Param_String()).TryCreateData((object)"abc", out var text));
    // The string constraint must wrap "abc" as exactly one GH_String.
    Assert.Equal("abc", Assert.IsType<Grasshopper.Kernel.Types.GH_String>(Assert.Single(text.AllData(true))).Value);

    var extrusion = Rhino.Geometry.Extrusion.Create(new Rhino.Geometry.ArcCurve(), 2.0, true);
    // An extrusion offered to a Brep constraint must be accepted and give exactly one item.
    Assert.True(new GH_GeometricGooConstraint(Rhino.DocObjects.ObjectType.Brep, 0).TryCreateData((object)extrusion, out var breps));
    Assert.Single(breps.AllData(true));
  }
}
