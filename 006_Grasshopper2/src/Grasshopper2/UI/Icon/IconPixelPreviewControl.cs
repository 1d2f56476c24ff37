/*
 * Renders an icon into a bitmap at its pixel size, then paints that bitmap magnified into a square
 * with a grid over it so each pixel can be seen. The Icon setter is the only place the bitmap is
 * built, and OnDraw only reads it. The background colour is baked into the bitmap at the moment
 * Icon is assigned.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.UI.Icon
{
  /// <summary>
  /// Preview area of pixel size a vector icon is rendered at.
  /// </summary>
  public class IconPixelPreviewControl : FlexControl
  {
    IIcon _icon;
    /// <summary>
    /// Rendering of _icon at IconSize; null while no icon is set.
    /// </summary>
    Bitmap _bitmap;

    public IconPixelPreviewControl() : base()
    {
      base.Draw += OnDraw;
      // Panning and zooming are off so the preview stays fixed to the inner bounds.
      base.AllowPan = false;
      base.AllowZoom = false;
      // Default size, kept for icons that are not a VectorIcon.
      IconSize = new Size(24, 24);
    }

    public IIcon Icon
    {
      get { return _icon; }
      set
      {
        // Cleared first so assigning null leaves no old bitmap behind.
        _bitmap = null;
        _icon = value;
        // Vector icons bring their own size; other icons reuse whatever IconSize was last set.
        if (value is VectorIcon vx)
        {
          IconSize = vx.Size;
        }
        if (value is object)
        {
          _bitmap = value.DrawToBitmap(IconSize, 0, BackgroundColor);
        }
        Invalidate();
      }
    }

    public Size IconSize { get; private set; }

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      Context g = e.Graphics.ControlContext;
      g.Graphics.Clear(BackgroundColor);

      // Largest square inside the bounds, adjusted by -5 on its sides to leave a margin.
      var r = InnerBounds.ToInnerSquare();
      r.AdjustSides(-5);

      // The local copy ensures the reference that was null-checked is the one drawn.
      var b = _bitmap;
      if (b is object)
      {
        // No interpolation, so each icon pixel shows as a hard-edged block.
        g.Graphics.ImageInterpolation = ImageInterpolation.None;
        g.Graphics.DrawImage(b, r);

        using (Pen pen = new Pen(BackgroundColor.Contrast(0.2f), 0.5f))
        {
          // The inclusive bound draws Width+1 lines, so a 24-pixel bitmap gets 25 vertical lines
          // including both borders. Line i sits at fraction i/Width across the square.
          for (int i = 0; i <= b.Width; i++)
          {
            var d = r.PointAt((float)i / (float)b.Width, 0);
            g.Graphics.DrawLine(pen, d.X, r.Top, d.X, r.Bottom);
          }

          for (int i = 0; i <= b.Height; i++)
          {
            var d = r.PointAt(0, (float)i / (float)b.Height);
            g.Graphics.DrawLine(pen, r.Left, d.Y, r.Right, d.Y);
          }
        }
      }
    }
  }
}
