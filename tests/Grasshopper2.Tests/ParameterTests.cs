/*
 * Tests that connecting two number parameters a second time is refused without adding an undo
 * record or a second wire, and that a new material editor starts with one item of persistent data.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo;

namespace Grasshopper2Tests
{
  /// <summary>Wires and default data of parameters.</summary>
  public class ParameterTests
  {
    public ParameterTests() => Core.Start();

    [Fact]
    public void ConnectingAnExistingWireAgainChangesNothingAndRecordsNoUndo()
    {
      var a = new NumberParameter();
      var b = new NumberParameter();
      Assert.True(Connections.Connect(a, b));

      var undo = ActionList.Empty;
      // This second Connect gets an undo list, and it must return false, leave the list empty and
      // keep b at one input.
      Assert.False(Connections.Connect(a, b, undo));
      Assert.Equal(0, undo.Count);
      Assert.Equal(1, b.Inputs.Count);
    }

    [Fact]
    public void ANewMaterialEditorOutputsItsMaterial()
    {
      var m = new MaterialEditorObject();
      Assert.Equal(1, m.PersistentDataWeak.ItemCount);
    }
  }
}
