// Stand-in for the host SDK: Rhino.Geometry.PlaneFitResult (outcome of a plane or line fit).
namespace Rhino.Geometry
{
  public enum PlaneFitResult
  {
    Failure = -1,
    Success = 0,
    Inaccurate = 1
  }
}
