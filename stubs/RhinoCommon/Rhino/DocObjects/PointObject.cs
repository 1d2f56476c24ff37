// Stand-in for the host SDK: Rhino.DocObjects.PointObject, a document object holding a point.
namespace Rhino.DocObjects
{
  public class PointObject : RhinoObject
  {
    internal PointObject() { }

    public Geometry.Point PointGeometry => Geometry as Geometry.Point;
  }
}
