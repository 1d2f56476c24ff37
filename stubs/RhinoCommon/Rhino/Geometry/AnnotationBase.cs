// Stand-in for the host SDK: Rhino.Geometry.AnnotationBase, the base of text, leaders and dimensions.
namespace Rhino.Geometry
{
  public abstract class AnnotationBase : GeometryBase
  {
    public virtual AnnotationType AnnotationType => AnnotationType.Unset;

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Annotation;
  }
}
