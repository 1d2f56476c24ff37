/*
 * Sets the two dash inputs of the bulk meta data component by name and checks that each value
 * lands under its own key in the meta data on output 1.
 */
using System.Linq;
using Grasshopper2.Data.Meta;
using MetaComponents.Modify;

namespace MetaComponentsTests
{
  public class BulkAssignTests
  {
    // Plot dashes go under their own key and leave the display dashes as given.
    [Fact]
    public void PlotDashesAreStoredUnderThePlotDashesKey()
    {
      var bulk = new BulkAssignMetaData();
      // Finds an input by its display name; Single throws if no input, or more than one, has that
      // name.
      int Input(string name) => Enumerable.Range(0, bulk.Parameters.InputCount).Single(i => bulk.Parameters.Input(i).Nomen.Name == name);
      bulk.InAny(Input("Display Dashes"), "Short");
      bulk.InAny(Input("Plot Dashes"), "Long");

      var meta = Solve.Run(bulk).Out<MetaData>(1).Single();

      Assert.Equal(("Short", "Long"), (meta[StandardNames.Display.Dashes].IntendedData, meta[StandardNames.Rhino.PlotDashes].IntendedData));
    }
  }
}
