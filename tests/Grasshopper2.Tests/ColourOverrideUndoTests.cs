/*
 * Round-trips one parameter colour override undo action through a byte array and checks that its
 * concrete type survives.
 */
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2Tests
{
  /// <summary>Colour override undo actions kept in a saved history.</summary>
  public class ColourOverrideUndoTests
  {
    public ColourOverrideUndoTests() => Core.Start();

    [Fact]
    public void ParameterColourActionReadsBackAsItself()
    {
      var action = new ParameterColourOverrideAction(new NumberParameter());

      var bytes = GrasshopperIO.IO.WriteStorableToByteArray(action);
      // Asking for the base Action type leaves the stored data to pick which class is built.
      var again = GrasshopperIO.IO.ReadStorableFromByteArray<Grasshopper2.Undo.Action>(bytes);

      Assert.IsType<ParameterColourOverrideAction>(again);
    }
  }
}
