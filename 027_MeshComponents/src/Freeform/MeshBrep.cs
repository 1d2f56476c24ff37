/*
 * Meshes surface-like geometry with RhinoCommon's mesher. The input is first converted to a Brep,
 * whether it arrives as a Brep, surface, extrusion, SubD or anything Brep.TryConvertBrep accepts.
 * The Brep is meshed with the default meshing parameters, with the two grid counts overridden and
 * double precision turned on. The quads can optionally be split into triangles. If any resulting
 * mesh is invalid, a warning carrying its validation log replaces the output.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;

using System.Linq;
using System.Collections.Generic;

using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace MeshComponents.Freeform
{
  [IoId("00000000-8d61-4a2f-9969-42172221f88b")]
  [Author("ZalriTix")]
  public sealed class MeshBrep : Component
  {
    public MeshBrep() : base(new Nomen("Mesh From Surface", "Create a triangular mesh from a surface.", "Mesh", "Freeform", 1, Rank.Normal))
    { }

    public MeshBrep(IReader reader) : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "S", "Surface to mesh.", Access.Item);
      inputs.AddBoolean("Triangulate", "T", "Triangulate", Access.Item).Set(new[] { false });
      inputs.AddInteger("Grid min count", "Gmi", "The minimal grid count in the initial quad mesh", Access.Item).Set(new[] { 1 });
      inputs.AddInteger("Grid max count", "Gma", "The maximal grid count in the initial quad mesh", Access.Item).Set(new[] { 10000000 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Meshes", "Ms", "The mesh or meshes obtained by the default Rhino mesher.",Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out GeometryBase geo)) return;

      Brep brep = null;
      if (geo is Brep b)
      {
        brep = b;
      }
      else if (geo is Surface srf)
      {
        brep = srf.ToBrep();
      }
      else if (geo is Extrusion ext)
      {
        brep = ext.ToBrep();
      }
      else if (geo is SubD subd)
      {
        brep = subd.ToBrep();
      }
      else
      {
        brep = Brep.TryConvertBrep(geo);
      }
      // Geometry that cannot be turned into a Brep ends the solve silently, with no message and no
      // output.
      if (brep == null) return;

      access.GetItem(1, out bool triangulate);
      access.GetItem(2, out int gridMinCount);
      access.GetItem(3, out int gridMaxCount);

      // GridMinCount and GridMaxCount bound the number of quads in the initial grid, before
      // refinement. The defaults of 1 and 10000000 leave that range wide.
      var mp = MeshingParameters.Default;
      mp.GridMinCount = gridMinCount;
      mp.GridMaxCount = gridMaxCount;
      mp.DoublePrecision = true;

      var meshes = brep.ToMeshSafe(mp);
      // When Triangulate is true, every quad face in each mesh is converted to triangles.
      foreach (var m in meshes) if (meshes != null && triangulate) m.Faces.ConvertQuadsToTriangles();
      var log0 = "";
      // Any stops at the first invalid mesh, so log0 holds only that mesh's validation log. One
      // invalid mesh is enough to suppress the whole output.
      bool anyInvalid = meshes.Any(m => {
        if (m.IsValidWithLog(out var log)) return false;
        log0 = log;
        return true;
      });
      if (anyInvalid)
      {
        access.AddWarning("Triangulation resulted in an invalid mesh.", log0);
        return;
      }

      // The output keeps only non-null, valid meshes, in the order the mesher returned them.
      access.SetTwig(0, meshes.Where(m => m!=null && m.IsValid).ToArray());
    }
  }
}
