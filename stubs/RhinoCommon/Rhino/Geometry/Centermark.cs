// Stand-in for the host SDK: Rhino.Geometry.Centermark, a mark at a circle's center (kept as data).
namespace Rhino.Geometry
{
  public abstract class Centermark : Dimension
  {
  }
}
