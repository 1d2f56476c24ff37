// Stand-in for the host scripting core (Rhino.Runtime.Code): a bitmap image (pixel data kept as bytes).

namespace Rhino.Runtime.Code.Display;

public sealed class Bitmap
{
  public static Bitmap Empty { get; } = new Bitmap(Array.Empty<byte>(), 0);

  /// <summary>A bitmap of the given width; the height follows from 4 bytes a pixel.</summary>
  public Bitmap(byte[] bytes, int width)
  {
    Bytes = bytes ?? Array.Empty<byte>();
    Width = width;
    Height = width > 0 ? Bytes.Length / (4 * width) : 0;
  }

  public int Width { get; }
  public int Height { get; }
  public byte[] Bytes { get; }
}
