/*
 * Builds a C# script component, wires sources into its inputs x and y, and solves it in a document
 * registered with the document server. Output 0 carries the printed lines or error text, and
 * output 1 carries the value assigned to A. The third test saves a wired document to XML, reads it
 * back and solves the copy, so its result depends on the type hints surviving the archive.
 */
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;
using ScriptComponents;

namespace ScriptComponents.Tests
{
  public class ScriptComponentTests
  {
    /// <summary>
    /// Plays the editor: a C# script component with the given script, its inputs x and y wired from
    /// generic parameters holding the values, solved in a new document.
    /// </summary>
    static Component_CSNET_Script Solve(string script, object x, object y, IGH_TypeHint hint = null)
    {
      var component = new Component_CSNET_Script();
      component.ScriptSource.ScriptCode = script;
      var document = new GH_Document();
      Grasshopper.Instances.DocumentServer.AddDocument(document);
      // Input 0 is x and input 1 is y; each gets its own generic source.
      foreach (var (index, value) in new[] { (0, x), (1, y) })
      {
        var source = new Param_GenericObject();
        // The source is not added to the document; its single value is placed straight into
        // volatile data on path {0}.
        source.AddVolatileDataList(new GH_Path(0), new[] { value });
        ((Param_ScriptVariable)component.Params.Input[index]).TypeHint = hint;
        component.Params.Input[index].AddSource(source);
      }
      document.AddObject(component, false);
      document.NewSolution(false);
      return component;
    }

    /// <summary>
    /// AllData(false) keeps null entries, so a failed solution still yields one string per item.
    /// </summary>
    static string[] Out(GH_Component component) => component.Params.Output[0].VolatileData.AllData(false).Select(g => g.ToString()).ToArray();

    [Fact]
    public void ScriptAddsItsInputsAndPrints()
    {
      // With double hints the sum is 3.0 + 4.5 = 7.5, and Print formats 3.0 as "3".
      var component = Solve("A = x + y;\nPrint(\"sum of {0} and {1}\", x, y);", 3.0, 4.5, new GH_DoubleHint_CS());

      Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
      Assert.Equal(7.5, ((GH_Number)component.Params.Output[1].VolatileData.AllData(false).Single()).Value);
      Assert.Equal(new[] { "sum of 3 and 4.5" }, Out(component));
    }

    [Fact]
    public void ScriptWithAnErrorReportsItAndGivesNoValue()
    {
      var component = Solve("A = x;\nA = missing + 1;", 1, 2);

      var error = Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
      Assert.StartsWith("Error (CS0103): The name 'missing' does not exist in the current context", error);
      Assert.EndsWith("(line 2)", error);
      Assert.Equal(new[] { error }, Out(component));
      // AllData(false) keeps nulls, so this passes only if every item of A is null.
      Assert.All(component.Params.Output[1].VolatileData.AllData(false), Assert.Null);
    }

    [Fact]
    public void ScriptKeepsItsInputsTypeHintsThroughAnArchive()
    {
      var document = new GH_Document();
      var component = new Component_CSNET_Script();
      component.ScriptSource.ScriptCode = "A = x + y;";
      foreach (var (index, value) in new[] { (0, 3.0), (1, 4.5) })
      {
        var source = new Param_Number();
        // Persistent data is written into the archive, so the read document still has values to
        // solve.
        source.SetPersistentData(value);
        document.AddObject(source, false);
        ((Param_ScriptVariable)component.Params.Input[index]).TypeHint = new GH_DoubleHint_CS();
        component.Params.Input[index].AddSource(source);
      }
      document.AddObject(component, false);
      var archive = new GH_Archive();
      archive.AppendObject(document, "Definition");
      var saved = new GH_Archive();
      // The archive is written to XML text and parsed into a second archive, so nothing is shared
      // with the original objects.
      Assert.True(saved.Deserialize_Xml(archive.Serialize_Xml()));
      var read = new GH_Document();
      Assert.True(saved.ExtractObject(read, "Definition"));
      // Registered with the document server before solving, as Solve does for its documents.
      Grasshopper.Instances.DocumentServer.AddDocument(read);

      read.NewSolution(false);

      var solved = read.Objects.OfType<Component_CSNET_Script>().Single();
      Assert.Empty(solved.RuntimeMessages(GH_RuntimeMessageLevel.Error));
      // No error and a numeric sum of 7.5 after reading show that the double hints came back with
      // the inputs.
      Assert.Equal(7.5, ((GH_Number)solved.Params.Output[1].VolatileData.AllData(false).Single()).Value);
    }
  }
}
