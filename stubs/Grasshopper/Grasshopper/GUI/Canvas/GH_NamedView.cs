// Stand-in for the older node editor's SDK: a stored view of the canvas (a location and zoom); there is no canvas to move here.
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
  public class GH_NamedView
  {
    public GH_NamedView(string name, PointF location, float zoom, GH_NamedViewType type)
    {
      Name = name;
      Location = location;
      Zoom = zoom;
      Type = type;
    }

    public string Name { get; }
    public PointF Location { get; }
    public float Zoom { get; }
    public GH_NamedViewType Type { get; }

    /// <summary>Moves the canvas to the view over <paramref name="duration"/> milliseconds.</summary>
    public void SetToViewport(GH_Canvas canvas, int duration)
    {
      if (canvas is null) return;
      canvas.Viewport.Zoom = Zoom;
    }
  }
}
