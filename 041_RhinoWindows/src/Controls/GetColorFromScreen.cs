using System;
using System.Windows.Media;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// Eye dropper: takes the colour of the screen pixel under the mouse cursor.
  /// </summary>
  public class GetColorFromScreen
  {
    public Color Color { get; set; }

    public event EventHandler<Color> ColorChanged;

    public void GetColor()
    {
      var position = System.Windows.Forms.Cursor.Position;
      using (var bitmap = new System.Drawing.Bitmap(1, 1))
      {
        using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
          graphics.CopyFromScreen(position, System.Drawing.Point.Empty, new System.Drawing.Size(1, 1));
        var c = bitmap.GetPixel(0, 0);
        Color = Color.FromArgb(c.A, c.R, c.G, c.B);
      }
      ColorChanged?.Invoke(this, Color);
    }
  }
}
