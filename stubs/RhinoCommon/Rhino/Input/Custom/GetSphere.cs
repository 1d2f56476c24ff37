// Stand-in for the host SDK: Rhino.Input.Custom.GetSphere, asks for the centre of a sphere and then
// its radius (or diameter).
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetSphere
  {
    public GetSphere() { }

    public bool InDiameterMode { get; set; }

    public Result Get(out Sphere sphere)
    {
      sphere = Sphere.Unset;
      var rc = RhinoGet.GetPoint("Center of sphere", false, out var centre);
      if (rc != Result.Success)
        return rc;
      var size = 1.0;
      rc = RhinoGet.GetNumber(InDiameterMode ? "Diameter" : "Radius", false, ref size, 0.0, double.MaxValue);
      if (rc != Result.Success)
        return rc;
      sphere = new Sphere(centre, InDiameterMode ? 0.5 * size : size);
      return Result.Success;
    }
  }
}
