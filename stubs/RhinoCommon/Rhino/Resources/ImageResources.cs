// Stand-in for the host SDK: Rhino.UI.ImageResources, the host's embedded images. The host's image
// resources are not part of the stand-in: no SVG is found for any id.
using System.Reflection;

namespace Rhino.UI
{
  public static class ImageResources
  {
    public static string SvgFromResourceId(string resourceId, Assembly assembly) => null;

    /// <summary>The svg drawn into a bitmap of the size. Drawing svg is a renderer's work: the stand-in gives a blank (transparent) bitmap of the size.</summary>
    public static Eto.Drawing.Bitmap CreateEtoBitmap(string svg, int width, int height, bool darkMode)
      => new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);

    /// <summary>The svg drawn into an icon of the size (blank, as <see cref="CreateEtoBitmap"/>).</summary>
    public static Eto.Drawing.Icon CreateEtoIcon(string svg, int width, int height, bool darkMode)
      => new Eto.Drawing.Icon(1f, CreateEtoBitmap(svg, width, height, darkMode));
  }
}
