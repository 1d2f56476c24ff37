/*
 * Tests of number maps and colour maps: filling from shader shapes, resizing, posterising, cutting
 * out a part and setting a channel, each on maps of 4 by 4 or smaller whose values can be checked
 * by hand.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Imaging.Shaders;

namespace Grasshopper2Tests
{
  public class ImagingTests
  {
    [Fact]
    public void ShapeMapKeepsTheBackgroundOutsideEveryShape()
    {
      var shapes = new IShaderGeometry[] { new RectangleShaderGeometry(0, 1, 0, 1, 5) };
      // The shape carries the value 5, and the 0 passed here is the background, which fills every
      // cell outside the shape, such as (3, 3).
      var map = NumberMap.CreateFromShapes(4, 4, 0, shapes);
      Assert.Equal(5, map[0, 0]);
      Assert.Equal(0, map[3, 3]);
    }

    [Fact]
    public void ResizeAveragesInsteadOfSummingAndKeepsUpsampledValues()
    {
      // Column-wise constant rows: value y + 1 in every column.
      var map = new NumberMap(new[] { new[] { 1.0, 2.0 }, new[] { 1.0, 2.0 }, new[] { 1.0, 2.0 }, new[] { 1.0, 2.0 } }, true);

      // Each pair of merged columns holds the same value, so averaging keeps 1 and 2, where
      // summing would give 2 and 4.
      var narrow = map.Resize(2, 2, ResizingInterpolation.Linear);
      Assert.Equal(1.0, narrow[0, 0], 9);
      Assert.Equal(2.0, narrow[1, 1], 9);

      var wide = map.Resize(8, 2, ResizingInterpolation.Linear);
      // Doubling the width must keep the constant rows unchanged up to the far edge.
      Assert.Equal(1.0, wide[7, 0], 9);

      var flat = map.Resize(4, 1, ResizingInterpolation.Linear);
      // Collapsing the rows holding 1 and 2 into one row gives their mean, 1.5.
      Assert.Equal(1.5, flat[0, 0], 9);
    }

    [Fact]
    public void PosteriseOfAConstantMapCanPickTheFirstEntry()
    {
      // Every cell is 0.1, and with the entries 0 and 1 the result is the first entry, 0.
      var map = new NumberMap(2, 2, 0.1).Posterise(0.0, 1.0);
      Assert.Equal(0.0, map[1, 1]);
    }

    [Fact]
    public void SingleColourMapCanBeCutAndHaveAChannelSet()
    {
      var map = new ColourMap(4, 4, new Color(0.2f, 0.4f, 0.6f, 1f));

      var sub = map.SubMap(0, 2, 0, 2);
      Assert.Equal(2, sub.Width);
      // A sub map of a single-colour map holds that same colour, which the map exposes as
      // Constant.
      Assert.Equal(map.Constant, sub[1, 1]);

      var red = ColourMap.SetChannel(map, 1f, Channel.Red);
      // Only the red channel becomes 1; green, blue and alpha keep their values.
      Assert.Equal(new Color(1f, 0.4f, 0.6f, 1f), red[3, 3]);
    }
  }
}
