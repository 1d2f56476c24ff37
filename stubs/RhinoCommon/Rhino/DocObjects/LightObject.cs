// Stand-in for the host SDK: Rhino.DocObjects.LightObject, a light of a document's light table.
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class LightObject : RhinoObject
  {
    internal LightObject() { }

    public Light LightGeometry => Geometry as Light;
  }
}
