// Stand-in for the host SDK: Rhino.DocObjects.CurveObject, a document object holding a curve.
namespace Rhino.DocObjects
{
  public class CurveObject : RhinoObject
  {
    internal CurveObject() { }
  }
}
