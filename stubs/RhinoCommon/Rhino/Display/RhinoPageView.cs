// Stand-in for the host SDK: Rhino.Display.RhinoPageView, a layout (page) view. The host example makes none.
namespace Rhino.Display
{
  public class RhinoPageView : RhinoView
  {
    RhinoPageView() : base(null, string.Empty, Geometry.Point3d.Origin, Geometry.Vector3d.ZAxis, true) { }
  }
}
