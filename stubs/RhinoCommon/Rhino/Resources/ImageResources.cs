// Stand-in for the host SDK: Rhino.UI.ImageResources, the host's embedded images. The host's image
// resources are not part of the stand-in: no SVG is found for any id.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rhino.UI
{
  public static class ImageResources
  {
    /// <summary>The svg text of the assembly's embedded resource; null when the assembly has no such resource.</summary>
    public static string SvgFromResourceId(string resourceId, Assembly assembly)
    {
      using (var stream = assembly?.GetManifestResourceStream(resourceId))
        return stream is null ? null : new System.IO.StreamReader(stream).ReadToEnd();
    }

    /// <summary>The host's table of image ids (id to light and dark svg): empty, the host's images are not here.</summary>
    static Dictionary<Guid, Tuple<string, string>> ImageIdMap { get; } = new Dictionary<Guid, Tuple<string, string>>();

    /// <summary>The light and dark svg of the image id; null when the table has no such id.</summary>
    public static Tuple<string, string> SvgResourceFromId(Guid id) => ImageIdMap.TryGetValue(id, out var svg) ? svg : null;

    public static string SvgFromResourceId(Guid id, bool darkMode) => darkMode ? SvgResourceFromId(id)?.Item2 : SvgResourceFromId(id)?.Item1;

    /// <summary>The image id's svg drawn at the size; null when the table has no such id.</summary>
    public static System.Drawing.Bitmap CreateBitmap(Guid id, int width, int height, bool darkMode)
      => DrawingUtilities.BitmapFromSvg(SvgFromResourceId(id, darkMode), width, height, false);

    /// <summary>The svg drawn into a bitmap of the size. Drawing svg is a renderer's work: the stand-in gives a blank (transparent) bitmap of the size.</summary>
    public static Eto.Drawing.Bitmap CreateEtoBitmap(string svg, int width, int height, bool darkMode)
      => new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);

    /// <summary>The svg drawn into an icon of the size (blank, as <see cref="CreateEtoBitmap"/>).</summary>
    public static Eto.Drawing.Icon CreateEtoIcon(string svg, int width, int height, bool darkMode)
      => new Eto.Drawing.Icon(1f, CreateEtoBitmap(svg, width, height, darkMode));

    /// <summary>The svg of the assembly's embedded resource drawn into an icon of the size; null when the assembly has no such resource.</summary>
    public static Eto.Drawing.Icon CreateEtoIcon(string resourceId, Assembly assembly, int width, int height, bool darkMode)
      => SvgFromResourceId(resourceId, assembly) is string svg ? CreateEtoIcon(svg, width, height, darkMode) : null;
  }
}
