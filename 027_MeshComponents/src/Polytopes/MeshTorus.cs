/*
 * Builds a quad mesh of a torus whose tube radius can vary, sampled from a field at points along a
 * central circle. Process first computes one ring of vertices per slice, then links each ring to
 * the next with quads. The last ring closes back onto the first with a column shift set by the
 * offset input. Finally each normal is set to point away from the central circle.
 */
using System;
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("959F90A5-9EC2-4829-896B-B15BDDB93168")]
  [Author("ObleDor")]
  public sealed class MeshTorus : Component
  {
    public MeshTorus() : base(new Nomen("Mesh Torus", "Create a toroidal mesh.",
      "Mesh", "Polytope", 2, (Rank)10)) { }
    public MeshTorus(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Central Circle", "Ci", "Central circular rail.", Access.Item, Requirement.MustExist)
        .Set(new Circle[] { new Circle(Plane.WorldXY, 5.0) });
      inputs.AddField("Radius", "Rd", "Radius of torus at each slice.", new UiNumber(2, 1, 1e-1M, 100));
      inputs.AddInteger("Along Divisions", "Du", "Number of mesh facets along the central rail.", new UiInteger(30, 1, 120));
      inputs.AddInteger("Around Divisions", "Dv", "Number of mesh facets around the central rail.", new UiInteger(6, 1, 60));
      inputs.AddInteger("Around Offset", "Of", "Rotational offset of facets at the torus seam.", Access.Item, Requirement.MustExist)
        .Set(new int[] { 0 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Toroidal mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle circle);
      access.GetItem(1, out Field rad);
      access.GetItem(2, out int along);
      access.GetItem(3, out int around);
      access.GetItem(4, out int offset);
      access.RectifyDomain(ref around, (3, int.MaxValue), "around divisions");
      access.RectifyDomain(ref along, (3, int.MaxValue), "along divisions");

      var co = new Point3d[along][];
      for (int i = 0; i < along; ++i)
      {
        double u0 = 2.0 * Math.PI * i / along;
        var pt = circle.PointAt(u0);
        // The slice circle lies in the plane through pt that is spanned by the outward radial
        // direction and the central circle's normal, so v = 0 starts on the outer side.
        var c = new Circle(new Plane(pt, pt - circle.Center, circle.Normal), rad.ScalarAt(pt));
        // The twist grows linearly with u0, so that a full turn would add offset column steps.
        // With around = 6 and offset = 1 it approaches one sixth of a turn at the seam.
        double offset0 = u0 * offset / around;
        co[i] = new Point3d[around];
        for (int j = 0; j < around; ++j)
        {
          double v = 2.0 * Math.PI * j / around;
          co[i][j] = c.PointAt(v + offset0);
        }
      }

      var mesh = new Mesh();
      mesh.Vertices.UseDoublePrecisionVertices = true;

      // Rings are added in order, so vertex (i, j) has index i * around + j, and the face loop
      // relies on this.
      for (int i = 0; i < along; ++i) mesh.Vertices.AddVertices(co[i]);
      for (int i = 0; i < along; ++i)
      {
        int i1 = (i + 1) % along;
        for (int j = 0; j < around; ++j)
        {
          // Only the quads that close onto ring 0 shift their far columns by offset, wrapped by
          // ab, so they meet that ring's untwisted columns.
          int j1 = (i1 == 0) ? ab(j + offset) : j;
          int j2 = (i1 == 0) ? ab(j + offset + 1) : ab(j + 1);
          int a = i * around + j;
          int b = i1 * around + j1;
          int c = i1 * around + j2;
          int d = i * around + ab(j + 1);
          mesh.Faces.AddFace(a, b, c, d);
        }
      }

      var normals = new Vector3f[mesh.Vertices.Count];
      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var pt = mesh.Vertices.Point3dAt(i);
        var cp = circle.ClosestPoint(pt);
        var n = (pt - cp);
        n.Unitize();
        normals[i] = n.To3f();
      }
      mesh.Normals.SetNormals(normals);

      access.SetItem(0, mesh);

      int ab(int k) => Maths.Wrap(k, 0, around);
    }
  }
}
