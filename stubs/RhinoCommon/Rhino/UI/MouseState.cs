// Stand-in for the host SDK: Rhino.UI.MouseState, the mouse over a view as viewport controls see it.
using System.Drawing;
using Rhino.Display;

namespace Rhino.UI
{
  public class MouseState
  {
    /// <summary>Hook for the host example: the mouse at a location in a view, with a button down or none.</summary>
    public MouseState(RhinoView view, PointF location, MouseButton button)
    {
      View = view;
      Location = location;
      Button = button;
    }

    public RhinoView View { get; }
    public PointF Location { get; }
    public MouseButton Button { get; }

    /// <summary>The line from the near to the far plane of the view under the mouse.</summary>
    public Rhino.Geometry.Line FrustumLine =>
      View.ActiveViewport.GetFrustumLine(Location.X, Location.Y, out var line) ? line : Rhino.Geometry.Line.Unset;

  }
}
