/*
 * Shows an icon as an enlarged pixel grid: setting Icon renders it once to a bitmap at IconSize
 * over the background colour, and each redraw stretches that bitmap into a square frame with a
 * line on every pixel edge. Set IconSize before Icon, because changing it later does not re-render
 * the bitmap.
 */
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Icon.Vector
{
  public class IconPixelPreviewControl : FlexControl
  {
    private IIcon _icon = null;

    private Eto.Drawing.Bitmap _bitmap = null;

    public IconPixelPreviewControl()
    {
      Draw += OnDraw;

      AllowPan = false;
      AllowZoom = false;

      IconSize = new Eto.Drawing.Size(24, 24);
    }

    public IIcon Icon
    {
      get => _icon;
      set
      {
        // Clearing the bitmap first means a null icon leaves only the background drawn.
        _bitmap = null;
        _icon = value;

        if (value != null)
        {
          _bitmap = value.DrawToBitmap(IconSize, 0, BackgroundColor);
        }
        
        Invalidate();
      }
    }
    public Eto.Drawing.Size IconSize { get; set; }

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      var gc = e.Graphics.ControlContext;

      // Background
      gc.Graphics.Clear(BackgroundColor);

      var previewFrame = InnerBounds.ToInnerSquare();
      previewFrame.AdjustSides(-5f);

      var bmp = _bitmap;
      if (bmp != null)
      {
        // Nearest-neighbour scaling keeps each pixel a hard-edged block that lines up with the
        // grid.
        gc.Graphics.ImageInterpolation = ImageInterpolation.None;
        gc.Graphics.DrawImage(bmp, previewFrame);

        // Grid
        using (var gridPen = new Eto.Drawing.Pen(BackgroundColor.Contrast(0.2f), 0.5f))
        {
          // The loop includes Width so both outer edges get a line: a 24-pixel bitmap gives 25
          // lines, at fractions 0, 1/24 … 1.
          for (int i = 0; i <= bmp.Width; i++)
          {
            var pt = previewFrame.PointAt((float)i / bmp.Width, 0);

            gc.Graphics.DrawLine(gridPen, pt.X, previewFrame.Top, pt.X, previewFrame.Bottom);
          }

          for (int i = 0; i <= bmp.Height; i++)
          {
            var pt = previewFrame.PointAt(0, (float)i / bmp.Height);

            gc.Graphics.DrawLine(gridPen, previewFrame.Left, pt.Y, previewFrame.Right, pt.Y);
          }
        }
      }
    }
  }
}
