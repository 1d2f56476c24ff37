/*
 * Builds a quad mesh of a sphere from the six faces of a cube projected onto the unit sphere.
 * Process appends six rotated QuadArcFace grids to one shared mesh, and each append offsets its
 * face indices by the vertices already present. Vertices repeated along the cube edges are then
 * merged, and the unit mesh is scaled to the radius and moved onto the sphere's plane.
 */
using System.Collections.Generic;
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("E4CC0BAF-5E1F-494F-8174-EDDA9E67A83C")]
  [Author("ObleDor")]
  public sealed class MeshQuadSphere : Component
  {
    public MeshQuadSphere() : base(new Nomen("Mesh From Sphere (Quad)", "Create a spherical mesh based on a quadrilateral subdivision.",
      "Mesh", "Polytope", 2, (Rank)10)) { }
    public MeshQuadSphere(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Sphere", "Sp", "Spherical envelope for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Sphere[] { new Sphere(Plane.WorldXY, 1.0) });
      inputs.AddInteger("Division Count", "Dv", "Number of mesh edges per quad edge.", new UiInteger(3, 1, 60));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Spherical quadrilateral mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Sphere sphere);
      access.GetItem(1, out int divisions);
      // The count feeds AppendToMesh, which divides 1.0 by it and sizes its arrays from it, so it
      // has to stay positive.
      access.RectifyPositive(ref divisions, "divisions");

      var mesh = new Mesh();

      // (0,0) is the top face. Each (k,1) turns it a quarter turn about X and then k quarter turns
      // about Z, giving the four sides. (0,2) turns it half a turn about X, giving the bottom.
      var t = new QuadArcFace(0, 0);
      t.AppendToMesh(mesh, divisions);
      t = new QuadArcFace(0, 1);
      t.AppendToMesh(mesh, divisions);
      t = new QuadArcFace(1, 1);
      t.AppendToMesh(mesh, divisions);
      t = new QuadArcFace(2, 1);
      t.AppendToMesh(mesh, divisions);
      t = new QuadArcFace(3, 1);
      t.AppendToMesh(mesh, divisions);
      t = new QuadArcFace(0, 2);
      t.AppendToMesh(mesh, divisions);

      // Neighbouring faces compute their shared edge points separately, so the points are snapped
      // within 1e-6 before identical vertices are combined.
      mesh.Vertices.Align(1e-6, null);
      mesh.Vertices.CombineIdentical(true, true);

      // Scale about the origin while the mesh is still centred there, before it is moved onto the
      // sphere.
      mesh.Transform(Transform.Scale(Point3d.Origin, sphere.Radius));
      mesh.Transform(Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane));

      access.SetItem(0, mesh);
    }

    public class QuadArcFace
    {
      /// <summary>
      /// The corners (±ρ,±ρ,ρ) and the rail midpoints (±σ,0,σ) lie on the unit sphere, because 3ρ²
      /// and 2σ² both round to 1.
      /// </summary>
      private const double ρ = 0.5773502691896257;
      private const double σ = 0.7071067811865476;

      Arc x0;
      Arc xm;
      Arc x1;

      public QuadArcFace(int xy, int z)
      {
        x0 = new Arc(new Point3d(-ρ, -ρ, ρ), new Point3d(-σ, 0.0, σ), new Point3d(-ρ, ρ, ρ));
        xm = new Arc(new Point3d(0.0, -σ, σ), new Point3d(0.0, 0.0, 1.0), new Point3d(0.0, σ, σ));
        x1 = new Arc(new Point3d(ρ, -ρ, ρ), new Point3d(σ, 0, σ), new Point3d(ρ, ρ, ρ));

        // Rotate about Z axis
        var xform0 = Transform.Rotation(0.5 * System.Math.PI * xy, Vector3d.ZAxis, Point3d.Origin);
        // Rotate about X axis
        var xform1 = Transform.Rotation(0.5 * System.Math.PI * z, Vector3d.XAxis, Point3d.Origin);

        // The X rotation is applied before the Z rotation, and rotations do not commute, so
        // swapping them would place the side faces elsewhere.
        x0.Transform(xform1);
        xm.Transform(xform1);
        x1.Transform(xform1);
        x0.Transform(xform0);
        xm.Transform(xform0);
        x1.Transform(xform0);
      }

      public Arc ArcAt(double u)
      {
        Point3d s, m, e;

        // Interpolates across the face. It takes the point at fraction u along each of the three
        // rails and returns the arc through them. A u at or past 0 or 1 uses the exact rail
        // endpoints.
        if (u <= 0)
        {
          s = x0.StartPoint;
          m = xm.StartPoint;
          e = x1.StartPoint;
        }
        else if (u >= 1.0)
        {
          s = x0.EndPoint;
          m = xm.EndPoint;
          e = x1.EndPoint;
        }
        else
        {
          s = x0.PointAt(x0.AngleDomain.ParameterAt(u));
          m = xm.PointAt(xm.AngleDomain.ParameterAt(u));
          e = x1.PointAt(x1.AngleDomain.ParameterAt(u));
        }

        return new Arc(s, m, e);
      }

      public void AppendToMesh(Mesh mesh, int density)
      {
        // Points are stored row by row, with density + 1 points per cross arc, so density 3 gives
        // 16 points and 9 faces. Each normal is the point itself, which already has unit length
        // because every arc lies on the unit sphere.
        var pp = new Point3d[(1 + density) * (1 + density)];
        var nn = new Vector3f[pp.Length];
        var ff = new MeshFace[density * density];
        int k = 0;
        double uv = 1.0 / density;
        for (int u = 0; u <= density; u++)
        {
          var arc = ArcAt(u * uv);
          for (int v = 0; v <= density; v++)
          {
            var p = arc.PointAt(arc.AngleDomain.ParameterAt(v * uv));
            pp[k++] = p;

            var n = new Vector3f((float)p.X, (float)p.Y, (float)p.Z);
            nn[k - 1] = n;
          }
        }

        k = 0;
        var ix = mesh.Vertices.Count;
        for (int u = 0; u < density; u++)
        {
          for (int v = 0; v < density; v++)
          {
            // Each quad runs from point (u,v) to (u,v+1), (u+1,v+1) and (u+1,v). With density 3 on
            // an empty mesh the first face is 0,1,5,4. ix shifts these indices past the vertices
            // already in the mesh.
            var j = ix + u * (density + 1) + v;
            ff[k++] = new MeshFace(j, j + 1, j + 1 + density + 1, j + density + 1);
          }
        }

        mesh.Vertices.AddVertices(pp);
        mesh.Normals.AddRange(nn);
        mesh.Faces.AddFaces(ff);
      }
    }
  }
}
