// Stand-in for the older node editor's SDK: the rounded box a canvas object is drawn as, with its
// wire grips. Nothing is drawn.
using System;
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
  public class GH_Capsule : IDisposable
  {
    private GH_Capsule(GH_Palette palette)
    {
      Palette = palette;
    }

    public GH_Palette Palette { get; }

    public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(palette);
    public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int[] radii, int highlight) => new GH_Capsule(palette);
    public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int radius, int highlight) => new GH_Capsule(palette);

    public void AddInputGrip(float y) { }
    public void AddOutputGrip(float y) { }
    public void SetJaggedEdges(bool left, bool right) { }
    public void Render(Graphics graphics, bool selected, bool locked, bool hidden) { }
    public void Dispose() { }
    public GH_CapsuleRenderEngine RenderEngine { get; } = new GH_CapsuleRenderEngine();
  }
}
