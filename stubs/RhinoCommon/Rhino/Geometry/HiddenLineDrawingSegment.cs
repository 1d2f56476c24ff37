// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawingSegment, a piece of a drawn curve with its
// visibility. The hidden line stand-in makes none.
namespace Rhino.Geometry
{
  public class HiddenLineDrawingSegment
  {
    public enum Visibility
    {
      Visible,
      Hidden,
      Duplicate,
      Clipped
    }

    public HiddenLineDrawingObjectCurve ParentCurve { get; }
    public Curve CurveGeometry { get; }
    public Visibility SegmentVisibility { get; }
    public bool IsSceneSilhouette { get; }
  }
}
