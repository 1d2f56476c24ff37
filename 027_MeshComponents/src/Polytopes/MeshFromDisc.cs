/*
 * Covers a circle with a fan mesh: TriDisc joins n rim points to the centre with triangles, while
 * QuadDisc uses 2n rim points so that each quad spans two rim segments plus the centre. Process
 * picks one by the Quad Facets toggle, which defaults to false, so triangles are made unless the
 * toggle is set.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Polytopes
{
  [IoId("00000000-1a0a-4d73-beac-3ae3e4642391")]
  [Author("LeeT")]
  public sealed class MeshFromDisc : Component
  {
    public MeshFromDisc()
      : base(new Nomen("Mesh From Disc", "Create a mesh with radially oriented facets covering a circular disc.",
          "Mesh",
          "Polytope",
          2, Rank.Normal))
    {
    }

    public MeshFromDisc(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Circle", "Ci", "Boundary of disc.", Access.Item).Set(new Circle(Plane.WorldXY, 1));

      inputs.AddInteger("Facet Count", "Fn", "Number of facets.", new UiInteger(12, 1, 360));

      inputs.AddBoolean("Quad Facets", "Qf", "Specifies whether the mesh is made out of quadrilaterals instead of triangles.", ("Quads", "Create a mesh with quadrilateral facets."), ("Tris", "Create a mesh with triangular facets.")).Set(new bool[1]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Disc mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle circle);
      access.GetItem(1, out int n);
      access.GetItem(2, out bool quad);
      if (quad)
      {
        // Quads need a count of at least 2 and triangles at least 3. RectifyDomain receives the
        // count by reference before it reaches the builder.
        access.RectifyDomain(ref n, (2, int.MaxValue), "quad count");
        access.SetItem(0, QuadDisc(circle, n));
      }
      else
      {
        access.RectifyDomain(ref n, (3, int.MaxValue), "triangle count");
        access.SetItem(0, TriDisc(circle, n));
      }
    }

    public static Mesh TriDisc(Circle circle, int n)
    {
      var result = new Mesh();
      for (int i = 0; i < n; i++)
      {
        // Rim vertex i is at angle 2πi/n and carries the circle's normal. The centre is appended
        // last, at index n.
        result.Vertices.Add(circle.PointAt(2 * System.Math.PI * i / n));
        result.Normals.Add(circle.Normal.To3f());
      }
      result.Vertices.Add(circle.Center);
      result.Normals.Add(circle.Normal.To3f());
      // The modulo closes the fan: with n = 3, the last face is (2, 0, 3).
      for (int i = 0; i < n; i++) result.Faces.AddFace(i, (i + 1) % n, n);
      return result;
    }

    public static Mesh QuadDisc(Circle circle, int n)
    {
      var result = new Mesh();
      int c = 2 * n;
      for (int i = 0; i < c; i++)
      {
        result.Vertices.Add(circle.PointAt(2 * System.Math.PI * i / c));
        result.Normals.Add(circle.Normal.To3f());
      }
      result.Vertices.Add(circle.Center);
      result.Normals.Add(circle.Normal.To3f());
      for (int i = 0; i < n; i++)
      {
        // Quad i uses rim vertices 2i, 2i+1 and 2i+2 (wrapped by c) plus the centre at index c.
        // With n = 2, c = 4 and the faces are (0,1,2,4) and (2,3,0,4).
        int j = 2 * i;
        result.Faces.AddFace(j, j + 1, (j + 2) % c, c);
      }
      return result;
    }
  }
}
