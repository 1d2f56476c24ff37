// Stand-in for the host SDK: Rhino.UI.DrawingUtilities, drawing helpers of the host.
using System.Drawing;
using System.Reflection;

namespace Rhino.UI
{
  public static class DrawingUtilities
  {
    /// <summary>
    /// The svg drawn into a bitmap of the size; null when there is no svg. Drawing svg is a renderer's
    /// work: the stand-in gives a blank (transparent) bitmap of the size.
    /// </summary>
    public static Bitmap BitmapFromSvg(string svg, int width, int height, bool darkMode)
      => string.IsNullOrWhiteSpace(svg) ? null : new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

    /// <summary>The image embedded under the resource name in the assembly (the calling one when null); null when there is none.</summary>
    public static Image ImageFromResource(string resourceName, Assembly assembly)
    {
      assembly = assembly ?? Assembly.GetCallingAssembly();
      using (var stream = assembly.GetManifestResourceStream(resourceName))
        return stream == null ? null : new Bitmap(Image.FromStream(stream));
    }

    /// <summary>
    /// The image embedded under the resource name (an icon or a picture), scaled down to size x size
    /// pixels when it is larger; null when there is none.
    /// </summary>
    public static Bitmap LoadBitmapWithScaleDown(string resourceName, int size, Assembly assembly)
    {
      assembly = assembly ?? Assembly.GetCallingAssembly();
      using (var stream = assembly.GetManifestResourceStream(resourceName))
      {
        if (stream == null)
          return null;
        using (var image = Image.FromStream(stream))
          return image.Width > size || image.Height > size ? new Bitmap(image, new Size(size, size)) : new Bitmap(image);
      }
    }
  }
}
