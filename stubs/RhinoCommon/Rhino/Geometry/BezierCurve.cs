// Stand-in for the host SDK: Rhino.Geometry.BezierCurve (the code only names the type).
namespace Rhino.Geometry
{
  public class BezierCurve
  {
    BezierCurve() { }
  }
}
