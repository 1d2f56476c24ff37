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

    public static Eto.Drawing.Color ToEto(this System.Drawing.Color color) => Eto.Drawing.Color.FromArgb(color.R, color.G, color.B, color.A);

    public static System.Drawing.Color ToSystemDrawing(this Eto.Drawing.Color color) => System.Drawing.Color.FromArgb(color.ToArgb());
    /// <summary>A point in the host's screen coordinates as an Eto screen point (the same here: one screen, no scaling).</summary>
    public static Eto.Drawing.PointF ToEtoScreen(this Rhino.Geometry.Point2d point, Eto.Forms.Screen screen) => new Eto.Drawing.PointF((float)point.X, (float)point.Y);
  }
}
