/*
 * Converts pixel coordinates to byte offsets in locked bitmap data, and linear pixel indices back
 * to coordinates. Offset uses the data's scan width as the row stride, so with a stride of 1024
 * and 4 bytes per pixel, pixel (10, 2) starts at byte 2088.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Extensions
{
  public sealed class PixelSpace
  {
    public PixelSpace(BitmapData data)
    {
      if (data == null)
        throw new ArgumentNullException(nameof(data));

      Width = data.Image.Width;
      Height = data.Image.Height;
      PixelSize = data.BytesPerPixel;
      LineSize = data.ScanWidth;
    }

    public int LineSize { get; }
    public int PixelSize { get; }

    public int Width { get; }
    public int Height { get; }

    public int Offset(int x, int y)
    {
      return y * LineSize + x * PixelSize;
    }
    /// <summary>
    /// The index counts pixels row by row with no padding, so Width 100 and index 250 give x 50 and
    /// y 2.
    /// </summary>
    public void IndexCoordinates(int index, out int x, out int y)
    {
      y = index / Width;
      x = index - y * Width;
    }
  }
}
