using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace OldSdkComponents.Tests
{
  /// <summary>
  /// Plays the editor: wires the given values into a component's inputs and solves it in a document.
  /// </summary>
  internal static class Solve
  {
    /// <summary>
    /// Each entry feeds one input (by index): a single value or an array of values (one branch).
    /// </summary>
    public static T Run<T>(T component, params (int input, object values)[] feeds) where T : GH_Component
    {
      var doc = new GH_Document();
      Grasshopper.Instances.DocumentServer.AddDocument(doc);
      foreach (var (input, values) in feeds)
      {
        var source = new Param_GenericObject();
        source.AddVolatileDataList(new GH_Path(0), values is System.Array array ? array : new[] { values });
        component.Params.Input[input].AddSource(source);
      }
      doc.AddObject(component, false);
      doc.NewSolution(false);
      return component;
    }

    public static List<IGH_Goo> Output(this GH_Component component, int index) => component.Params.Output[index].VolatileData.AllData(false).ToList();
  }
}
