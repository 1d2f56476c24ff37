// Stand-in for a platform's locked bitmap data: the BitmapHandler's ARGB buffer, pinned while locked
// (4 bytes a pixel, rows width * 4 bytes apart, the ARGB int as it is stored).
using System.Runtime.InteropServices;
using Eto.Drawing;

namespace Eto.Headless
{
  class PixelData : BitmapData
  {
    readonly int[] pixels;
    readonly int width;
    GCHandle handle;

    public PixelData(Image image, int[] pixels, int width) : this(image, pixels, width, GCHandle.Alloc(pixels, GCHandleType.Pinned))
    {
    }

    PixelData(Image image, int[] pixels, int width, GCHandle handle) : base(image, handle.AddrOfPinnedObject(), width * 4, 32, null, false)
    {
      this.pixels = pixels;
      this.width = width;
      this.handle = handle;
    }

    public override int TranslateArgbToData(int argb) => argb;

    public override int TranslateDataToArgb(int bitmapData) => bitmapData;

    public override Color GetPixel(int x, int y) => Color.FromArgb(pixels[y * width + x]);

    public override void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color.ToArgb();

    internal void Free()
    {
      if (handle.IsAllocated)
        handle.Free();
    }
  }
}
