// Stand-in for the host SDK: Rhino.Display.CalculateBoundingBoxEventArgs, asks display conduits what
// they will draw, so views can be zoomed to it.
using Rhino.Geometry;

namespace Rhino.Display
{
  public class CalculateBoundingBoxEventArgs : DrawEventArgs
  {
    internal CalculateBoundingBoxEventArgs(DisplayPipeline display) : base(display) { }

    public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;

    public void IncludeBoundingBox(BoundingBox box) => BoundingBox = BoundingBox.Union(BoundingBox, box);
  }
}
