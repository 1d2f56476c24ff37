/*
 * Checks a flex control's cushioned projection, a crossing window selection and the padding of a
 * colour picker disc texture, each on fixed sizes and points.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.ColourPicker.Models;
using Grasshopper2.UI.Flex;
using LineF = Grasshopper2.Eto.Drawing.LineF;

namespace Grasshopper2Tests
{
  /// <summary>Flex controls, window selection and colour picker textures.</summary>
  public class CanvasAndFlexTests
  {
    public CanvasAndFlexTests() => Core.Start();

    [Fact]
    public void CushioningPullsContentTowardsTheUncoveredEdge()
    {
      var control = new FlexControl { Size = new Size(200, 100) };
      control.ContentBounds = new RectangleF(0, 0, 400, 100);
      control.Projection = new Projection(new PointF(16, 0), 1f);
      // gap is how far the projection origin sits past the left edge of the inner bounds.
      var gap = control.Projection.Origin.X - control.InnerBounds.Left;

      var cushioned = control.Projection.CushionProjection(control);

      // The cushion pulls the origin back by the square root of the gap. For example, a gap of 16
      // expects 16 - 4 = 12.
      Assert.Equal(16f - Math.Sqrt(gap), cushioned.Origin.X, 3);
    }

    [Fact]
    public void CrossingWindowSelectsALineThroughOneEndOfALongBox()
    {
      // The window starts at (100, 0) and is dragged left to (0, 10). The test requires this
      // right-to-left window to be a crossing one.
      var window = new WindowSelection(new PointF(100, 0)).Adapt(new PointF(0, 10));
      Assert.True(window.IsCrossing);

      // The box spans x 0..100 and y 0..10. The diagonal line passes through it only near x 0..10,
      // and with zero tolerance that must still count as selected.
      Assert.True(window.Selects(new LineF(new PointF(-10, -10), new PointF(20, 20)), 0f));
    }

    [Fact]
    public void PaddedDiscTextureHasNoTransparentPixels()
    {
      var cache = new LimitDiscCache(16, 16, 4);
      var texture = cache[RadialPalette.SpectralPalette, TextureCacheAccess.PrettyNow].Texture;

      // Width 24 is the disc size 16 plus a padding of 4 on each side.
      Assert.Equal(24, texture.Width);
      using var data = texture.Lock();
      // Every pixel is checked, padding included, and each must have some alpha.
      for (int x = 0; x < texture.Width; x++)
        for (int y = 0; y < texture.Height; y++)
          Assert.True(data.GetPixel(x, y).A > 0, $"pixel {x},{y} is transparent");
    }
  }
}
