// Stand-in for the host SDK: Rhino.DocObjects.HatchObject, a document object holding a hatch.
namespace Rhino.DocObjects
{
  public class HatchObject : RhinoObject
  {
    internal HatchObject() { }

    public Geometry.Hatch HatchGeometry => Geometry as Geometry.Hatch;
  }
}
