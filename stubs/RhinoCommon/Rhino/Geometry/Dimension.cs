// Stand-in for the host SDK: Rhino.Geometry.Dimension, the base of the dimension annotations; it keeps
// the dimension scale.
namespace Rhino.Geometry
{
  public abstract class Dimension : AnnotationBase
  {
    public double DimensionScale { get; set; } = 1.0;

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Annotation;
  }
}
