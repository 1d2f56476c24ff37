// Stand-in for the host SDK: Rhino.Input.Custom.GetPointDrawEventArgs, given to GetPoint's dynamic drawing.
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetPointDrawEventArgs : DrawEventArgs
  {
    internal GetPointDrawEventArgs(GetPoint source, DisplayPipeline display, Point3d point) : base(display)
    {
      Source = source;
      CurrentPoint = point;
    }

    public GetPoint Source { get; }
    public Point3d CurrentPoint { get; }
  }
}
