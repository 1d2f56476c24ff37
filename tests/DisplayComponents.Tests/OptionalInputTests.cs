using DisplayComponents.Analysis;
using DisplayComponents.Colours;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Rhino.Geometry;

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

    [Fact]
    public void UnmeshableShapeIsAnInvalidShape()
    {
      // The kernel stand-in meshes no brep, so this box gives no mesh.
      var c = new VisibilityShader();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set(Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1)));
      Assert.Equal("Invalid Shape", Assert.Single(Solve.Run(c).IterateOverAllMessages()).Text);
    }
  }
}
