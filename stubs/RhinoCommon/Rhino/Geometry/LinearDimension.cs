// Stand-in for the host SDK: Rhino.Geometry.LinearDimension, a distance dimension (the code only tests
// for the type; no linear dimension is made here).
namespace Rhino.Geometry
{
  public abstract class LinearDimension : Dimension
  {
    public override AnnotationType AnnotationType => AnnotationType.Aligned;
  }
}
