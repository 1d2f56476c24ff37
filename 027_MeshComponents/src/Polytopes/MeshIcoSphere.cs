/*
 * Builds a sphere mesh by subdividing each of an icosahedron's 20 triangles and pushing the
 * subdivision vertices onto the unit sphere. It then merges the vertices shared along triangle
 * edges, and only after that scales the mesh to the sphere's radius and moves it onto the sphere's
 * equatorial plane. IcoFace does the per-triangle subdivision and projection, while Process
 * supplies the twelve corner points and the face list.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Polytopes
{
  [IoId("00000000-e7e0-4b4b-ba88-6e83d4c34ca9")]
  [Author("LeeT")]
  public sealed class MeshIcoSphere : Component
  {
    public MeshIcoSphere()
      : base(new Nomen("Mesh From Sphere (Ico)", "Create a spherical mesh based on an icosahedral subdivision.",
          "Mesh",
          "Polytope",
          2, Rank.Normal))
    {
    }

    public MeshIcoSphere(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Sphere", "Sp", "Spherical envelope for mesh.", Access.Item).Set(new Sphere(Plane.WorldXY, 1));

      inputs.AddInteger("Division Count", "Dv", "Number of mesh edges per icosahedral edge.", new UiInteger(2, 1, 20));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Spherical icosahedral mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Sphere sphere);
      access.GetItem(1, out int v);
      // The division count is adjusted by reference before it is used as the density for every
      // face.
      access.RectifyPositive(ref v, "divisions");

      // create icosahedron in base plane, faces oriented toward pole
      var pts = new[]
      {
        new Point3d(0, 0, -1),
        new Point3d(0, 0.894427191, -0.4472135955),
        new Point3d(-0.8506508084, 0.2763932023, -0.4472135955),
        new Point3d(-0.5257311121, -0.7236067977, -0.4472135955),
        new Point3d(0.5257311121, -0.7236067977, -0.4472135955),
        new Point3d(0.8506508084, 0.2763932023, -0.4472135955),
        new Point3d(-0.5257311121, 0.7236067977, 0.4472135955),
        new Point3d(-0.8506508084, -0.2763932023, 0.4472135955),
        new Point3d(0, -0.894427191, 0.4472135955),
        new Point3d(0.8506508084, -0.2763932023, 0.4472135955),
        new Point3d(0.5257311121, 0.7236067977, 0.4472135955),
        new Point3d(0, 0, 1),
      };

      var mesh = new Mesh();

      // Each face's mesh is appended separately, so vertices along a shared edge appear once per
      // adjacent face until they are merged below.
      new IcoFace(pts[0], pts[2], pts[1]).AppendToMesh(mesh, v);
      new IcoFace(pts[0], pts[3], pts[2]).AppendToMesh(mesh, v);
      new IcoFace(pts[0], pts[4], pts[3]).AppendToMesh(mesh, v);
      new IcoFace(pts[0], pts[5], pts[4]).AppendToMesh(mesh, v);
      new IcoFace(pts[0], pts[1], pts[5]).AppendToMesh(mesh, v);
      new IcoFace(pts[1], pts[2], pts[6]).AppendToMesh(mesh, v);
      new IcoFace(pts[2], pts[3], pts[7]).AppendToMesh(mesh, v);
      new IcoFace(pts[3], pts[4], pts[8]).AppendToMesh(mesh, v);
      new IcoFace(pts[4], pts[5], pts[9]).AppendToMesh(mesh, v);
      new IcoFace(pts[5], pts[1], pts[10]).AppendToMesh(mesh, v);
      new IcoFace(pts[6], pts[2], pts[7]).AppendToMesh(mesh, v);
      new IcoFace(pts[7], pts[3], pts[8]).AppendToMesh(mesh, v);
      new IcoFace(pts[8], pts[4], pts[9]).AppendToMesh(mesh, v);
      new IcoFace(pts[9], pts[5], pts[10]).AppendToMesh(mesh, v);
      new IcoFace(pts[10], pts[1], pts[6]).AppendToMesh(mesh, v);
      new IcoFace(pts[6], pts[7], pts[11]).AppendToMesh(mesh, v);
      new IcoFace(pts[7], pts[8], pts[11]).AppendToMesh(mesh, v);
      new IcoFace(pts[8], pts[9], pts[11]).AppendToMesh(mesh, v);
      new IcoFace(pts[9], pts[10], pts[11]).AppendToMesh(mesh, v);
      new IcoFace(pts[10], pts[6], pts[11]).AppendToMesh(mesh, v);

      // Align pulls vertices within 1E-6 of each other together, so duplicated edge vertices from
      // neighbouring faces match before CombineIdentical welds them.
      mesh.Vertices.Align(1E-6);
      mesh.Vertices.CombineIdentical(true, true);
      // Scaling about the world origin is only correct while the unit sphere is still centred
      // there, so it must come before the plane-to-plane move to the sphere's centre and
      // orientation.
      mesh.Transform(Transform.Scale(Point3d.Origin, sphere.Radius));
      mesh.Transform(Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane));
      access.SetItem(0, mesh);
    }

    /// <summary>
    /// Holds one icosahedron face and appends its subdivided, sphere-projected mesh to a target
    /// mesh. It keeps no reference to that mesh between calls.
    /// </summary>
    public class IcoFace
    {
      private Triangle _tri;

      public IcoFace(Point3d a, Point3d b, Point3d c)
      {
        _tri = new Triangle(a, b, c);
      }

      public void AppendToMesh(Mesh mesh, int density)
      {
        // ToMesh splits the triangle at the given density, so its new vertices lie on the flat
        // face, inside the unit sphere.
        var meshPart = _tri.ToMesh(density);
        for (var k = 0; k < meshPart.Vertices.Count; k++)
        {
          var p = meshPart.Vertices.Point3dAt(k);
          // Unitizing the position vector moves the vertex radially onto the unit sphere. The same
          // unit vector is also the vertex's exact outward normal there.
          var v = new Vector3d(p.X, p.Y, p.Z);
          v.Unitize();
          meshPart.Vertices.SetVertex(k, v.X, v.Y, v.Z);
          meshPart.Normals.SetNormal(k, Grasshopper2.Extensions.VectorExtensionMethods.To3f(v));
        }
        mesh.Append(meshPart);
      }
    }
  }
}
