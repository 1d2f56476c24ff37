/*
 * Turns a planar polyline into a mesh using RhinoCommon's Mesh.CreateFromClosedPolyline. An open
 * polyline is closed first by appending its first point to a copy.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.UI;

using Grasshopper2.Parameters;

using Rhino.Display;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
  [IoId("00000000-4d0c-40d8-9214-170bc4aeaec4")]
  [Author("ObleDor")]
  public sealed class MeshBoundary : Component
  {
    public MeshBoundary()
      : base(new Nomen("Mesh From Boundary", "Create a mesh out of a planar polyline boundary.", "Mesh", "Freeform", 3, Rank.Normal))
    { }

    public MeshBoundary(IReader reader) : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      var bdInput = inputs.AddPolyline("Boundary", "Bd", "Planar, closed polyline boundary for the mesh.", Access.Item);
      // The default is a closed, non-convex outline of eight corners in the XY plane.
      bdInput.Set(new[] { new Polyline(new Point3d[] { Point3d.Origin, new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 1, 0), new Point3d(2, 2, 0), new Point3d(-1, 2, 0), new Point3d(-1, 1, 0), new Point3d(0, 1, 0), Point3d.Origin }) });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Constructed mesh.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Polyline pl);
      if (!pl.IsClosed)
      {
        // The polyline is duplicated first so that adding the closing point leaves the incoming
        // value untouched.
        pl = pl.Duplicate();
        pl.Add(pl[0]);
      }

      var m = Mesh.CreateFromClosedPolyline(pl);
      // A null result means RhinoCommon could not build a mesh, so the component reports an error
      // and sets no output.
      if (m == null)
      {
        access.AddError("Mesh creation failed", "A mesh could not be created from the boundary polyline.");
        return;
      }
      // Vertex normals are computed so the new mesh has shading data.
      m.Normals.ComputeNormals();

      access.SetItem(0, m);
    }
  }
}
