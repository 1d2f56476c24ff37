using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

/// <summary>
/// Evaluates the curves of a region by index: the start and length of each curve's domain, and
/// planar points along it.
/// </summary>
public interface ICurveEvaluator
{
  double DomainStart(int curve);
  double DomainLength(int curve);
  Point2d PointAt(int curve, double t);
}
