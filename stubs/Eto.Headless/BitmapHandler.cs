// Stand-in for a platform's bitmap handler: a 32-bit ARGB pixel buffer that Lock, GetPixel, Clone and
// resizing (nearest pixel) work on. Drawing on it through Graphics changes nothing; an image file or
// stream gives a blank bitmap of the size its PNG header states (other formats: empty); Save writes nothing.
using System;
using System.IO;
using System.Reflection;
using Eto.Drawing;

namespace Eto.Headless
{
  public class BitmapHandler : Handler
  {
    static readonly byte[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    int[] pixels = new int[0];
    int width, height;

    protected override object Call(string name, MethodInfo method, object[] args)
    {
      switch (name)
      {
        case "Create":
          if (args[0] is string fileName)
            using (var stream = File.OpenRead(fileName))
              Read(stream);
          else if (args[0] is Stream stream)
            Read(stream);
          else if (args[0] is int)
            Allocate((int)args[0], (int)args[1]);
          else
            Resize((Image)args[0], (int)args[1], (int)args[2]);
          return null;
        case "get_Size":
          return new Size(width, height);
        case "Lock":
          return new PixelData((Image)Values["Widget"], pixels, width);
        case "Unlock":
          ((PixelData)args[0]).Free();
          return null;
        case "GetPixel":
          return Color.FromArgb(pixels[(int)args[1] * width + (int)args[0]]);
        case "Clone":
          var area = (Rectangle?)args[0] ?? new Rectangle(0, 0, width, height);
          var copy = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppRgba);
          var target = (BitmapHandler)copy.Handler;
          for (var y = 0; y < area.Height; y++)
            Array.Copy(pixels, (area.Y + y) * width + area.X, target.pixels, y * area.Width, area.Width);
          return copy;
      }
      return base.Call(name, method, args);
    }

    void Allocate(int width, int height)
    {
      this.width = width;
      this.height = height;
      pixels = new int[width * height];
    }

    void Read(Stream stream)
    {
      var header = new byte[24];
      var count = 0;
      for (int read; count < header.Length && (read = stream.Read(header, count, header.Length - count)) > 0; )
        count += read;
      for (var i = 0; i < pngSignature.Length; i++)
        if (count < header.Length || header[i] != pngSignature[i])
          return;
      // Only the big-endian width and height at bytes 16 and 20 of the PNG header are read, so
      // every pixel stays 0 (transparent black), whereas a platform decodes the image's pixels.
      Allocate(header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19], header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23]);
    }

    void Resize(Image image, int width, int height)
    {
      Allocate(width, height);
      if (!(image.Handler is BitmapHandler source) || source.width == 0 || source.height == 0)
        return;
      for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++)
          pixels[y * width + x] = source.pixels[y * source.height / height * source.width + x * source.width / width];
    }
  }
}
