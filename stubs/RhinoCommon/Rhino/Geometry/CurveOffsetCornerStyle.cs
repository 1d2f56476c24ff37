// Stand-in for the host SDK: Rhino.Geometry.CurveOffsetCornerStyle (corner treatment of curve offsets).
namespace Rhino.Geometry
{
  public enum CurveOffsetCornerStyle
  {
    None = 0,
    Sharp = 1,
    Round = 2,
    Smooth = 3,
    Chamfer = 4
  }
}
