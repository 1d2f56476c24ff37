// Stand-in for the host SDK: Rhino.Input.Custom.GetPointMouseEventArgs, given to GetPoint when the point moves.
using System;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetPointMouseEventArgs : EventArgs
  {
    internal GetPointMouseEventArgs(GetPoint source, RhinoViewport viewport, Point3d point)
    {
      Source = source;
      Viewport = viewport;
      Point = point;
    }

    public GetPoint Source { get; }
    public RhinoViewport Viewport { get; }
    public Point3d Point { get; }
    public bool ShiftKeyDown => false;
    public bool ControlKeyDown => false;
  }
}
