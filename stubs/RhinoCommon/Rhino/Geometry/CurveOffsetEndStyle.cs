// Stand-in for the host SDK: Rhino.Geometry.CurveOffsetEndStyle (end treatment of curve offsets).
namespace Rhino.Geometry
{
  public enum CurveOffsetEndStyle
  {
    None = 0
  }
}
