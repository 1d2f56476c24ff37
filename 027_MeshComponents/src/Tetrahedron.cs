/*
 * Builds a closed four-face triangle mesh from four points. Process passes each face to CreateFace
 * together with the vertex not on that face, so the triangle can be wound to face away from it.
 * CreateFace gives every face its own three vertices, so the mesh has twelve unshared vertices.
 * Each computed vertex normal therefore matches its face normal.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents
{
  [IoId("00000000-3d6a-48ca-afb6-f367b715c161")]
  [Author("MarkT")]
  public sealed class Tetrahedron : Component
  {
    public Tetrahedron()
      : base(new Nomen
      (
        "Tetrahedron",
        "Create a mesh tetrahedron from four vertex points.",
        "Mesh", "Freeform", 5, (Rank)10
      ) )
    {

    }

    public Tetrahedron(IReader reader)
      : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Point A", "Pa", "First vertex of tetrahedron.", Access.Item)
        .Set((new Point3d(0.0, 0.0, 0.0)));
      inputs.AddPoint("Point B", "Pb", "Second vertex of tetrahedron.", Access.Item)
        .Set((new Point3d(4.0, 0.0, 0.0)));
      inputs.AddPoint("Point C", "Pc", "Third vertex of tetrahedron.", Access.Item)
        .Set((new Point3d(2.0, 3.0, 0.0)));
      inputs.AddPoint("Point D", "Pd", "Fourth vertex of tetrahedron.", Access.Item)
        .Set((new Point3d(2.0, 2.0, 4.0)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh representing the tetrahedron.", access: Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d pa);
      access.GetItem(1, out Point3d pb);
      access.GetItem(2, out Point3d pc);
      access.GetItem(3, out Point3d pd);

      var mesh = new Mesh();
      // Each call lists three corners and then the opposite fourth point, so all four faces are
      // covered once.
      CreateFace(mesh, pa, pb, pc, pd);
      CreateFace(mesh, pa, pb, pd, pc);
      CreateFace(mesh, pa, pc, pd, pb);
      CreateFace(mesh, pb, pc, pd, pa);
      mesh.Normals.ComputeNormals();
      access.SetItem(0, mesh);
    }

    private static void CreateFace(Mesh mesh, Point3d p0, Point3d p1, Point3d p2, Point3d opposite)
    {
      // A positive dot product means the face normal points toward the opposite vertex, and
      // swapping p1 and p2 reverses the winding; with the defaults, A, B, C gives the normal (0,
      // 0, 12), whose dot with D is 48, so the face is flipped. Coplanar points give zero and no
      // swap.
      if (Vector3d.CrossProduct(p1 - p0, p2 - p0) * (opposite - p0) > 0.0)
      {
        var temp = p2;
        p2 = p1;
        p1 = temp;
      }

      // New vertices are appended, so the face indices start at the previous vertex count.
      var meshCount = mesh.Vertices.Count;
      mesh.Vertices.Add(p0);
      mesh.Vertices.Add(p1);
      mesh.Vertices.Add(p2);
      mesh.Faces.AddFace(meshCount, meshCount + 1, meshCount + 2);
    }
  }
}
