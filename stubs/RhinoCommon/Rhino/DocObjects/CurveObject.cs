// Stand-in for the host SDK: Rhino.DocObjects.CurveObject, a document object holding a curve.
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class CurveObject : RhinoObject
  {
    internal CurveObject() { }

    public Curve CurveGeometry => Geometry as Curve;
  }
}
