// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawingObject, an object added to a hidden line
// drawing, with the tag it was added with.
namespace Rhino.Geometry
{
  public class HiddenLineDrawingObject
  {
    public object Tag { get; }
  }
}
