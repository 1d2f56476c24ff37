/*
 * Tests of SVG import and export for vector icons, round-tripping an icon palette, arc updates,
 * stacking boxes vertically and numberline tick layout, each on small input with a known result.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Numberline;
using GrasshopperIO;

namespace Grasshopper2Tests
{
  /// <summary>Vector icons, icon palettes, box stacks and numberlines on plain input.</summary>
  public class IconAndLayoutTests
  {
    public IconAndLayoutTests() => Core.Start();

    [Fact]
    public void SvgArcWithRunTogetherFlagsImportsAsACurve()
    {
      // The arc flags "01" are run together with no separator, which SVG path syntax allows, and
      // must be read as large-arc 0 and sweep 1.
      var icon = SvgIcon.FromXml("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 24 24'><path d='M2 12a5 5 0 0110 0' fill='none' stroke='#000'/></svg>");

      // The half circle from (2,12) to (12,12) passes over its top at (7,7).
      var svg = icon.ToSvgXml();
      // The arc is exported as cubic Bézier segments.
      Assert.Contains(" C ", svg);
      Assert.Contains(", 7 7", svg);
    }

    [Fact]
    public void PaletteReadFromStoreHashesLikeTheOriginal()
    {
      var palette = IconPalette.GrasshopperDefault;
      // Writes the palette to bytes and reads it back.
      var restored = IO.ReadStorableFromByteArray<IconPalette>(IO.WriteStorableToByteArray(palette));

      Assert.Equal(palette, restored);
      // Equal objects must hash alike, or dictionaries would not find the restored palette.
      Assert.Equal(palette.GetHashCode(), restored.GetHashCode());
    }

    [Fact]
    public void TangentArcKeepsItsShapeAfterAnUpdate()
    {
      // An arc through (2, 2) and (12, 2) with (7, -3) on it has centre (7, 2) and radius 5.
      var arc = Arc.Make(new PointF(2, 2), new PointF(12, 2), new PointF(7, -3));
      var built = arc.Value;
      // An update for a name the arc does not use must leave its centre and radius as they were
      // built.
      arc.Update("unrelated", 0.5);

      Assert.Equal(built.Centre.X, arc.Value.Centre.X, 3);
      Assert.Equal(built.Centre.Y, arc.Value.Centre.Y, 3);
      Assert.Equal(built.Radius, arc.Value.Radius, 3);
    }

    [Fact]
    public void VerticalStackPadsAfterAnEmptyBox()
    {
      var boxes = Layout.StackVertical(new PointF(0, 0), new LayoutPadding(2, 4), new SizeF(8, 10), new SizeF(8, 0), new SizeF(8, 10));
      // The third box's top is 2 of padding, 10 for the first box, a gap of 4, 0 for the empty box
      // and another gap of 4, making 20, so the empty box still gets its gap.
      Assert.Equal(2 + 10 + 4 + 0 + 4, boxes[2].Top);
    }

    [Fact]
    public void NumberlineKeepsTheRequestedTicksAndItsBounds()
    {
      // The documented example: range 100 over 500 pixels at spacing 50 gives ticks every 10^1.
      Assert.Equal(1, TickLayout.SmallestTickExponent(100, 500, 50));

      // A rectangle of zero width leaves no room for ticks.
      var collapsed = TickLayout.Create(new RectangleF(10, 10, 0, 20), 0, 1, Properties.Default);
      Assert.Equal(0, collapsed.TickCount);

      var layout = TickLayout.Create(new RectangleF(0, 0, 200, 30), 0, 10, Properties.Default);
      Assert.True(layout.TickCount > 0);
      Assert.False(layout.Bounds.IsEmpty);
      // The layout bounds must enclose the first tick's box.
      Assert.True(layout.Bounds.Contains(layout[0].TickBox));
    }
  }
}
