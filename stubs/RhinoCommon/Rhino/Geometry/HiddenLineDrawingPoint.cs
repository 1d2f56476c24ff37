// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawingPoint, a drawn point with its visibility.
// The hidden line stand-in makes none.
namespace Rhino.Geometry
{
  public class HiddenLineDrawingPoint
  {
    public enum Visibility
    {
      Visible,
      Hidden,
      Duplicate
    }

    public HiddenLineDrawingObject SourceObject { get; }
    public Point3d Location { get; }
    public Visibility PointVisibility { get; }
  }
}
