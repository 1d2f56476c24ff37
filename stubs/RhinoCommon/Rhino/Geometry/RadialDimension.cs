// Stand-in for the host SDK: Rhino.Geometry.RadialDimension, a radius or diameter dimension (the code
// only tests for the type; no radial dimension is made here).
namespace Rhino.Geometry
{
  public abstract class RadialDimension : Dimension
  {
    public override AnnotationType AnnotationType => AnnotationType.Radius;
  }
}
