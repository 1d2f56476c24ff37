/*
 * Checks that a parameter output action made before any wires exist removes, on undo, every wire
 * added from the source afterwards, at both ends: the source has no outputs and each target no
 * inputs.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2Tests
{
  /// <summary>Undo actions.</summary>
  public class UndoTests
  {
    public UndoTests() => Core.Start();

    [Fact]
    public void UndoingOutputsRemovesEveryWireAddedSince()
    {
      var doc = Document.NewInactiveDocument();
      var source = new NumberParameter();
      var a = new NumberParameter();
      var b = new NumberParameter();
      doc.Objects.Add(source);
      doc.Objects.Add(a);
      doc.Objects.Add(b);
      // Made before the wires are connected, so undo must return the source to an empty output
      // list.
      var action = new ParameterOutputAction(source);
      Connections.Connect(source, a);
      Connections.Connect(source, b);

      Assert.True(action.PerformUndo(doc));

      Assert.Equal(0, source.Outputs.Count);
      Assert.Equal(0, a.Inputs.Count);
      Assert.Equal(0, b.Inputs.Count);
    }
  }
}
