// Stand-in for the host SDK: Rhino.Input.Custom.GetArc, asks for the start, the end and a point on
// an arc; DefaultRadius is kept, these prompts do not offer it.
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetArc
  {
    public GetArc() { }

    public double DefaultRadius { get; set; } = 1.0;
    /// <summary>Whether a deformable (NURBS) result may be asked for; the prompts here give exact shapes either way.</summary>
    public bool AllowDeformable { get; set; }

    public Result Get(out Arc arc)
    {
      arc = Arc.Unset;
      var rc = RhinoGet.GetPoint("Start of arc", false, out var start);
      if (rc != Result.Success)
        return rc;
      rc = RhinoGet.GetPoint("End of arc", false, out var end);
      if (rc != Result.Success)
        return rc;
      rc = RhinoGet.GetPoint("Point on arc", false, out var interior);
      if (rc != Result.Success)
        return rc;
      arc = new Arc(start, interior, end);
      return arc.IsValid ? Result.Success : Result.Failure;
    }
  }
}
