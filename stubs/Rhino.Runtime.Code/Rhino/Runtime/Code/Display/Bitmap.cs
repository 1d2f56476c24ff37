// Stand-in for the host scripting core (Rhino.Runtime.Code): a bitmap image (pixel data kept as bytes).

namespace Rhino.Runtime.Code.Display;

public sealed class Bitmap
{
  public Bitmap(int width, int height, byte[] bytes)
  {
    Width = width;
    Height = height;
    Bytes = bytes ?? Array.Empty<byte>();
  }

  public int Width { get; }
  public int Height { get; }
  public byte[] Bytes { get; }
}
