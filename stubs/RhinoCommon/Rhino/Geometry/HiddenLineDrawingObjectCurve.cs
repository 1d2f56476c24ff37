// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawingObjectCurve, a curve of the drawing and the
// object it comes from.
namespace Rhino.Geometry
{
  public class HiddenLineDrawingObjectCurve
  {
    public HiddenLineDrawingObject SourceObject { get; }
  }
}
