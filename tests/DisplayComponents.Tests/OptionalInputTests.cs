using DisplayComponents.Colours;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace DisplayComponentsTests
{
  /// <summary>Part 026's components given only some of their inputs, or an input they cannot use.</summary>
  public class OptionalInputTests
  {
    [Fact]
    public void HexTextAloneGivesItsColour()
    {
      var c = new ColourFromHex();
      c.In(3, "#FF0000");
      var colour = Assert.Single(Solve.Run(c).Out<Colour>(0)).WithSpace(Space.Rgb);
      Assert.Equal(new[] { 1.0, 0.0, 0.0 }, new[] { colour[0], colour[1], colour[2] });
      Assert.Empty(c.IterateOverAllMessages());
    }
  }
}
