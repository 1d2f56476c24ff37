// Stand-in for the host SDK: Rhino.DocObjects.DetailViewObject, a layout detail, a document object
// holding a viewport.
using Rhino.Display;

namespace Rhino.DocObjects
{
  public class DetailViewObject : RhinoObject
  {
    internal DetailViewObject() { }

    public RhinoViewport Viewport { get; } = new RhinoViewport(null, "Detail", new Geometry.Point3d(0, 0, 100), new Geometry.Vector3d(0, 0, -1), true);
  }
}
