// Stand-in for the host SDK: Rhino.UI.DrawingUtilities, drawing helpers of the host.
using System.Drawing;
using System.Reflection;

namespace Rhino.UI
{
  public static class DrawingUtilities
  {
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
