// Stand-in for the host SDK: Rhino.Geometry.CurveExtensionStyle (how a curve is extended).
namespace Rhino.Geometry
{
  public enum CurveExtensionStyle
  {
    Line = 0,
    Smooth = 2
  }
}
