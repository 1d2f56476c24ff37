/*
 * Builds a two-by-two chequerboard bitmap and wraps it in texture brushes whose transform sets
 * where the pattern starts. The shared default texture is created once, on first use, and reused
 * by every brush.
 */
using System;
using Eto.Drawing;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.Extensions;

public static class BrushExtensionMethods
{
  private const int ChequerSize = 10;
  private static readonly object _chequerLock = new object();
  private static Bitmap _chequerTexture;
  public static Bitmap ChequerTexture
  {
    get
    {
      if (_chequerTexture == null)
      {
        lock (_chequerLock)
        {
          // Checked again inside the lock so two threads that both saw null don't each build a
          // texture.
          if (_chequerTexture == null)
            _chequerTexture = ChequerTextureCustom(ChequerSize, Colors.White, Colors.LightGrey);
        }
      }
      return _chequerTexture;
    }
  }

  public static Bitmap ChequerTextureCustom(int size, Color colour0, Color colour1)
  {
    if (size < 1)
      throw new ArgumentException("size must be larger than zero");
    // With size 10 the bitmap is 20×20. Diagonal quadrants share a colour, so tiling it gives an
    // unbroken board.
    var bitmap = new Bitmap(2 * size, 2 * size, PixelFormat.Format32bppRgba);
    using (var bitmapData = bitmap.Lock())
    {
      bitmapData.ClearRectangle(new Rectangle(0, 0, size, size), colour0);
      bitmapData.ClearRectangle(new Rectangle(size, 0, size, size), colour1);
      bitmapData.ClearRectangle(new Rectangle(0, size, size, size), colour1);
      bitmapData.ClearRectangle(new Rectangle(size, size, size, size), colour0);
    }
    return bitmap;
  }

  public static TextureBrush ChequerBrush() => ChequerBrush(PointF.Empty);
  public static TextureBrush ChequerBrush(PointF offset)
  {
    using (var matrix = Matrix.FromTranslation(offset))
    {
      return (ChequerBrush(matrix));
    }
  }

  public static TextureBrush ChequerBrush(IMatrix transform)
  {
    // A null transform falls back to an identity matrix, so the chequer starts at the origin.
    if (transform == null)
      transform = Matrix.Create();
    return new TextureBrush(ChequerTexture, 1f) { Transform = transform };
  }
}
