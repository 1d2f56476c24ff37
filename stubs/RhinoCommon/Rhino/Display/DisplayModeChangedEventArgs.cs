// Stand-in for the host SDK: Rhino.Display.DisplayModeChangedEventArgs, what DisplayPipeline.DisplayModeChanged
// passes: the viewport whose display mode changed.
using System;

namespace Rhino.Display
{
  public class DisplayModeChangedEventArgs : EventArgs
  {
    internal DisplayModeChangedEventArgs(RhinoViewport viewport)
    {
      Viewport = viewport;
    }

    public RhinoViewport Viewport { get; }
  }
}
