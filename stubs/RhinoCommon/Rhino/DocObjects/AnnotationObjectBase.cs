// Stand-in for the host SDK: Rhino.DocObjects.AnnotationObjectBase, a document object holding text or a dimension.
namespace Rhino.DocObjects
{
  public class AnnotationObjectBase : RhinoObject
  {
    internal AnnotationObjectBase() { }
  }
}
