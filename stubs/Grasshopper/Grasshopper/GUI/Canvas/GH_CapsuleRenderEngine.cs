// Stand-in for the older node editor's SDK: picks capsule colours for a palette and object state.
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
  public class GH_CapsuleRenderEngine
  {
    /// <summary>The capsule's grips, background and outlines, drawn by the editor (the stand-in draws nothing).</summary>
    public void RenderGrips_Alternative(Graphics graphics) { }
    public void RenderBackground_Alternative(Graphics graphics, Color colour, bool drawCap) { }
    public void RenderOutlines(Graphics graphics, float zoom, GH_PaletteStyle style) { }

    public static GH_PaletteStyle GetImpliedStyle(GH_Palette palette, bool selected, bool locked, bool hidden)
    {
      Color fill;
      switch (palette)
      {
        case GH_Palette.Warning: fill = Color.FromArgb(255, 140, 20); break;
        case GH_Palette.Error: fill = Color.FromArgb(200, 0, 0); break;
        case GH_Palette.Hidden: fill = Color.FromArgb(140, 140, 140); break;
        default: fill = Color.FromArgb(200, 200, 200); break;
      }
      if (selected)
        fill = Color.FromArgb(100, 200, 80);
      if (locked)
        fill = Color.FromArgb(fill.A / 2, fill);
      return new GH_PaletteStyle(fill, locked ? Color.Gray : Color.Black, locked ? Color.Gray : Color.Black);
    }
  }
}
