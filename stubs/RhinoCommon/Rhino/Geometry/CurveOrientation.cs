// Stand-in for the host SDK: Rhino.Geometry.CurveOrientation (winding of a closed planar curve).
namespace Rhino.Geometry
{
  public enum CurveOrientation
  {
    Undefined = 0,
    Clockwise = -1,
    CounterClockwise = 1
  }
}
