// Stand-in for the host SDK: Rhino.Geometry.CurveEvaluationSide (side from which a curve is evaluated at a kink).
namespace Rhino.Geometry
{
  public enum CurveEvaluationSide
  {
    Default = 0,
    Below = -1,
    Above = 1
  }
}
