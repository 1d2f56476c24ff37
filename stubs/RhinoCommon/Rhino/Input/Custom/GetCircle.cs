// Stand-in for the host SDK: Rhino.Input.Custom.GetCircle, asks for the centre of a circle in the
// world XY plane and then its radius (or diameter).
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetCircle
  {
    public GetCircle() { }

    public bool InDiameterMode { get; set; }
    public double DefaultSize { get; set; } = 1.0;
    /// <summary>Whether a deformable (NURBS) result may be asked for; the prompts here give exact shapes either way.</summary>
    public bool AllowDeformable { get; set; }

    public Result Get(out Circle circle)
    {
      circle = Circle.Unset;
      var rc = RhinoGet.GetPoint("Center of circle", false, out var centre);
      if (rc != Result.Success)
        return rc;
      var size = DefaultSize;
      rc = RhinoGet.GetNumber(InDiameterMode ? "Diameter" : "Radius", true, ref size, 0.0, double.MaxValue);
      if (rc != Result.Success && rc != Result.Nothing)
        return rc;
      circle = new Circle(new Plane(centre, Vector3d.ZAxis), InDiameterMode ? 0.5 * size : size);
      return Result.Success;
    }
  }
}
