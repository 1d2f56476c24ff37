// Stand-in for the host SDK: Rhino.DocObjects.ExtrusionObject, a document object holding an extrusion.
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class ExtrusionObject : RhinoObject
  {
    internal ExtrusionObject() { }

    public Extrusion ExtrusionGeometry => Geometry as Extrusion;
  }
}
