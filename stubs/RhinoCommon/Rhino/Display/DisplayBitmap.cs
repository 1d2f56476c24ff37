// Stand-in for the host SDK: Rhino.Display.DisplayBitmap, a bitmap prepared for drawing in a viewport.
using System;

namespace Rhino.Display
{
  public class DisplayBitmap : IDisposable
  {
    public DisplayBitmap(System.Drawing.Bitmap bitmap)
    {
      Bitmap = bitmap;
    }

    internal System.Drawing.Bitmap Bitmap { get; private set; }

    public void Dispose() => Bitmap = null;
  }
}
