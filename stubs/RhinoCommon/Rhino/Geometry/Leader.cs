// Stand-in for the host SDK: Rhino.Geometry.Leader, an arrow with text (the code only tests for the
// type; no leader is made here).
namespace Rhino.Geometry
{
  public abstract class Leader : AnnotationBase
  {
    public override AnnotationType AnnotationType => AnnotationType.Leader;
  }
}
