// Stand-in for the older node editor's SDK: drawing helpers.
using System;

namespace Grasshopper.GUI
{
  public static class GH_GraphicsUtil
  {
    /// <summary>
    /// The display scale of the interface; 1 on the stand-in's plain display.
    /// </summary>
    public static float UiScale => 1f;

    /// <summary>
    /// Blends from v0 at t0 to v1 at t1, clamped outside that range.
    /// </summary>
    public static int BlendInteger(double t0, double t1, int v0, int v1, double t)
    {
      double f = Math.Max(0.0, Math.Min(1.0, (t - t0) / (t1 - t0)));
      return (int)Math.Round(v0 + f * (v1 - v0));
    }

    /// <summary>A rounded highlight around a box; the stand-in draws nothing.</summary>
    public static void RenderHighlightBox(System.Drawing.Graphics graphics, System.Drawing.Rectangle box, int radius) { }

    /// <summary>An icon centred in a box; the stand-in draws nothing.</summary>
    public static void RenderIcon(System.Drawing.Graphics graphics, System.Drawing.RectangleF box, System.Drawing.Image icon) { }
  }
}
