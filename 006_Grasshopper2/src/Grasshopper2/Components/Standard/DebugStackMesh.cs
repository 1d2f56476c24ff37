/*
 * Moves a mesh straight up by the largest gap between any vertex and the topmost mesh surface
 * above it, so the moved copy would rest on the original. For each vertex a downward ray is cast
 * from just above the bounding box. A ray that misses is retried after a tiny random x/y nudge,
 * and vertices that never hit are ignored. The lift starts at zero, so it is never negative.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-0000-0000-0000-4a391075bcf1")]
  public sealed class DebugStackMesh : Component
  {
    public DebugStackMesh()
    : base(new Nomen(
      "Stack Mesh",
      "Move a mesh vertically until it lies on top of itself. " +
      "This component is meant for testing debugging tools and should never be part of a legitimate Grasshopper document.",
      "Debug",
      "Debug",
      1,
      rank: Rank.Hidden))
    { }

    public DebugStackMesh(IReader reader)
    : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh to move.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Moved mesh.", Grasshopper2.Parameters.Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.AddWarning("Debug Component", "This component is meant for testing debugging tools and should never be part of a legitimate Grasshopper document.");

      access.GetItem(0, out Mesh mesh);

      double z = 0.0;
      var meshBox = mesh.GetBoundingBox(true);
      // The fixed seed 3 makes the nudges, and therefore the result, repeat identically on every
      // run for the same mesh.
      var rand = new System.Random(3);
      foreach (var vertex in mesh.Vertices)
      {
        int tryCounter = 0;
        double x = vertex.X;
        double y = vertex.Y;
        Ray3d ray = default;
        double hit = double.NaN;
        while (true)
        {
          tryCounter++;
          // Each vertex gets at most eight casts; after that it is given up and skipped below.
          if (tryCounter > 8)
          {
            break;
          }
          // Starting one unit above the box's top keeps the ray origin outside the mesh. The
          // unit-length downward direction makes the hit parameter equal to the drop distance.
          ray = new Ray3d(new Point3d(x, y, meshBox.Max.Z + 1.0), -Rhino.Geometry.Plane.WorldXY.ZAxis);
          hit = Intersection.MeshRay(mesh, ray);
          if (!double.IsNaN(hit) && !double.IsInfinity(hit) && hit >= 0.0)
          {
            break;
          }
          // After a miss, for example when the ray grazes an edge, x and y move by a random offset
          // bounded by 1e-5, so the next cast takes a slightly different line.
          x += rand.NextDouble(-1e-5, 1e-5);
          y += rand.NextDouble(-1e-5, 1e-5);
        }
        if (double.IsNaN(hit) || double.IsInfinity(hit) || hit < 0.0)
        {
          continue;
        }
        var topPoint = ray.PointAt(hit);
        // Example: on a sphere of radius 10 centred at the origin, the bottom vertex at z = -10
        // finds the top surface near z = 10, giving a lift of about 20.
        z = System.Math.Max(z, topPoint.Z - vertex.Z);
      }
      mesh.Translate(0.0, 0.0, z);
      access.SetItem(0, mesh);
    }
  }
}
