// Stand-in for the host SDK: Rhino.Display.DrawEventArgs, what a display conduit is given when a view draws.
using System;

namespace Rhino.Display
{
  public class DrawEventArgs : EventArgs
  {
    internal DrawEventArgs(DisplayPipeline display)
    {
      Display = display;
    }

    public DisplayPipeline Display { get; }
    public RhinoViewport Viewport => Display.Viewport;
    public RhinoDoc RhinoDoc => Viewport.ParentView?.Document;
  }
}
