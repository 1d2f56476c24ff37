// Stand-in for the older node editor's SDK: an object that draws a preview in the host's viewports (nothing is drawn here).
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public interface IGH_PreviewObject
  {
    bool Hidden { get; set; }
    bool IsPreviewCapable { get; }
    BoundingBox ClippingBox { get; }
    void DrawViewportWires(IGH_PreviewArgs args);
    void DrawViewportMeshes(IGH_PreviewArgs args);
  }
}
