// Stand-in for the host SDK: Rhino.UI.EtoExtensions, helpers the host adds to Eto windows and colours.
// Window positions are kept in memory for the life of the process.
using System.Collections.Generic;
using Eto.Forms;

namespace Rhino.UI
{
  public static class EtoExtensions
  {
    static readonly Dictionary<string, Eto.Drawing.Rectangle> g_positions = new Dictionary<string, Eto.Drawing.Rectangle>();

    /// <summary>The host's look; the stand-in has none to apply.</summary>
    public static void UseRhinoStyle(this Control control) { }

    /// <summary>Applies theme colours to a control of the owner; the stand-in's theme never changes, so this runs once.</summary>
    public static void ApplyTheme<T>(this Control owner, T control, System.Action<T> apply) where T : Control => apply(control);
    public static void ApplyTheme(this Control control, System.Action apply) => apply();

    public static void SavePosition(this Window window) =>
      g_positions[window.GetType().FullName] = new Eto.Drawing.Rectangle(window.Location, window.Size);

    public static bool RestorePosition(this Window window)
    {
      if (!g_positions.TryGetValue(window.GetType().FullName, out var bounds))
        return false;
      window.Location = bounds.Location;
      window.Size = bounds.Size;
      return true;
    }

    public static void LocalizeAndRestore(this Window window) => window.RestorePosition();

    /// <summary>Shows the dialog while the document stays usable; with no main window here it is an Eto modal dialog.</summary>
    public static T ShowSemiModal<T>(this Dialog<T> dialog, RhinoDoc document, Window parent) => dialog.ShowModal(parent);

    public static Eto.Drawing.Color ToEto(this System.Drawing.Color color) => Eto.Drawing.Color.FromArgb(color.R, color.G, color.B, color.A);

    public static Eto.Drawing.Color ToEto(this Rhino.Display.Color4f color) => new Eto.Drawing.Color(color.R, color.G, color.B, color.A);

    /// <summary>An Eto copy of the bitmap, pixel by pixel; null for null.</summary>
    public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Bitmap bitmap)
    {
      if (bitmap == null)
        return null;
      var eto = new Eto.Drawing.Bitmap(bitmap.Width, bitmap.Height, Eto.Drawing.PixelFormat.Format32bppRgba);
      for (int y = 0; y < bitmap.Height; y++)
        for (int x = 0; x < bitmap.Width; x++)
          eto.SetPixel(x, y, bitmap.GetPixel(x, y).ToEto());
      return eto;
    }

    public static System.Drawing.Color ToSystemDrawing(this Eto.Drawing.Color color) => System.Drawing.Color.FromArgb(color.ToArgb());

    /// <summary>An Eto copy of the icon's image; null for null.</summary>
    public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Icon icon) => icon?.ToBitmap().ToEto();

    public static Eto.Drawing.Font ToEto(this System.Drawing.Font font) =>
      new Eto.Drawing.Font(font.FontFamily.Name, font.SizeInPoints,
        (font.Bold ? Eto.Drawing.FontStyle.Bold : 0) | (font.Italic ? Eto.Drawing.FontStyle.Italic : 0));
    /// <summary>A point in the host's screen coordinates as an Eto screen point (the same here: one screen, no scaling).</summary>
    public static Eto.Drawing.PointF ToEtoScreen(this Rhino.Geometry.Point2d point, Eto.Forms.Screen screen) => new Eto.Drawing.PointF((float)point.X, (float)point.Y);
    /// <summary>A rectangle in the host's screen coordinates as an Eto screen rectangle (the same here).</summary>
    public static System.Drawing.Rectangle ToSystemDrawingScreen(this Eto.Drawing.Rectangle rectangle, Eto.Forms.Screen screen) => new System.Drawing.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    public static Eto.Drawing.Rectangle ToEtoScreen(this System.Drawing.Rectangle rectangle) => new Eto.Drawing.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
  }
}
