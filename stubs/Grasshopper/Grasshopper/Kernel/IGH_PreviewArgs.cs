// Stand-in for the older node editor's SDK: what a component draws its preview with (the host's display; nothing is drawn here).
using Rhino.Display;

namespace Grasshopper.Kernel
{
  public interface IGH_PreviewArgs
  {
    DisplayPipeline Display { get; }
    RhinoViewport Viewport { get; }
  }
}
