/*
 * Draws a shadow behind a widget box from a bitmap cached per whole-pixel size. Create fills a
 * black rounded rectangle at offset Margin and then runs DropShadow over the pixels. Draw places
 * the bitmap Margin pixels up and left of the box, so that rectangle lies under the box.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using System.Collections.Generic;

namespace Grasshopper2.UI.Skinning
{

  /// <summary>
  /// Per size cache of the shadow drawn behind a widget's box.
  /// </summary>
  internal static class WidgetShadow
  {
    private const int Margin = 12;
    private const int Tail = 56;
    private const float CornerRadius = 3.0f;
    private const float Darkness = 0.55f;
    private const float Decay = 0.93f;

    private static readonly Dictionary<(int w, int h), Bitmap> _cache = new Dictionary<(int, int), Bitmap>();

    /// <summary>
    /// Paints the shadow around a box.
    /// </summary>
    public static void Draw(Graphics graphics, RectangleF box)
    {
      // Sizes round to whole pixels with a floor of one, e.g. a box 0.3 wide uses the cache entry
      // for width 1.
      int width = System.Math.Max(1, (int) System.Math.Round(box.Width));
      int height = System.Math.Max(1, (int) System.Math.Round(box.Height));

      Bitmap halo = Get(width, height);
      graphics.DrawImage(halo, box.X - Margin, box.Y - Margin);
    }

    private static Bitmap Get(int width, int height)
    {
      lock (_cache)
      {
        if (!_cache.TryGetValue((width, height), out Bitmap bitmap))
        {
          bitmap = Create(width, height);
          _cache[(width, height)] = bitmap;
        }

        return bitmap;
      }
    }

    private static Bitmap Create(int width, int height)
    {
      // Adds Margin on each side horizontally (24 = 2 × 12), but Margin above and Tail below, e.g.
      // a 40 by 20 box gives a 64 by 88 bitmap.
      Bitmap bitmap = new Bitmap(width + 24, height + Margin + Tail, PixelFormat.Format32bppRgba);
      using (Graphics graphics = new Graphics(bitmap))
      using (IGraphicsPath path = GraphicsPath.GetRoundRect(new RectangleF(Margin, Margin, width, height), CornerRadius))
      {
        graphics.Clear(Colors.Transparent);
        graphics.FillPath(Colors.Black, path);
      }

      using (BitmapData data = bitmap.Lock())
      {
        data.DropShadow(BitmapExtensionMethods.ShadowStyle.Wide, Darkness, Decay);
      }

      return bitmap;
    }
  }
}
