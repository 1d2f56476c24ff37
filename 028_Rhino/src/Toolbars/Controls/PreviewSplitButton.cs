using System.Drawing;
using System.Windows.Forms;

namespace Toolbars.Controls
{
  /// <summary>
  /// A button that shows a picture (light, or dark on a dark background) with its menu on an arrow at
  /// its right side; a click on the arrow opens the menu, a click elsewhere is the button's click.
  /// </summary>
  class PreviewSplitButton : Button
  {
    const int ArrowWidth = 14;

    public bool DarkImage { get; set; }
    public int ImageMargin { get; set; }
    public ContextMenuStrip Menu { get; set; }
    public Bitmap PreviewImage { get; set; }

    /// <summary>The size of the picture shown: the large button picture's, at the screen's scale.</summary>
    public Size PreviewBitmapSizeInPixels => RhInteropServices.ScaleSizeForDpi(BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Large));

    protected override void OnMouseUp(MouseEventArgs mevent)
    {
      if (Menu != null && mevent.Button == MouseButtons.Left && mevent.X >= Width - ArrowWidth)
      {
        Menu.Show(this, new Point(0, Height));
        return;
      }
      base.OnMouseUp(mevent);
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
      base.OnPaint(pevent);
      var g = pevent.Graphics;
      var picture = new Rectangle(ImageMargin, ImageMargin, PreviewBitmapSizeInPixels.Width, PreviewBitmapSizeInPixels.Height);
      if (DarkImage)
        g.FillRectangle(Brushes.Black, picture);
      if (PreviewImage != null)
        g.DrawImage(PreviewImage, picture);
      if (Menu == null)
        return;
      int x = Width - ArrowWidth / 2, y = Height / 2;
      g.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x - 3, y - 1), new Point(x + 4, y - 1), new Point(x, y + 3) });
    }
  }
}
