// Stand-in for the host SDK: Rhino.Geometry.OrdinateDimension, a dimension of a point's coordinate (kept as data).
namespace Rhino.Geometry
{
  public abstract class OrdinateDimension : Dimension
  {
  }
}
