/*
 * Tests one point against a twig of meshes using RhinoCommon's Mesh.IsPointInside. The document
 * tolerance and the Strict flag are passed straight to that call. It outputs whether any mesh
 * contains the point, plus the indices of those that do, each carrying the metadata of its mesh.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [IoId("00000000-fd78-443b-b3ef-142ddab7c232")]
  [Author("EvvaLia")]
  public sealed class MeshContainment : Component, IPinCushion
  {
    public MeshContainment() : base(new Nomen("Mesh Containment", "Determine whether a point is contained inside one or more closed meshes.", "Intersect", "Relation", 3, Rank.Normal)) { }
    public MeshContainment(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default mesh is a box from (-1,1,0) to (2,2,1), with one face per side.
      var mesh = Mesh.CreateFromBox(new BoundingBox(-1, 1, 0, 2, 2, 1), 1, 1, 1);
      inputs.AddMesh("Meshes", "Ms", "Meshes to include in the search.", Access.Twig).Set(mesh);
      inputs.AddPoint("Point", "Pt", "Point for inclusion test.", Access.Item).Set(new Point3d(0, 0, 0));
      inputs.AddBoolean("Strict", "St", "If true, the inclusion is strict.", Access.Item).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Inside", "In", "True if the point is on the inside of at least one of the meshes.", Access.Item);
      outputs.AddInteger("Indices", "Ix", "Indices of all meshes which contain the point.", Access.Twig);
    }

    /// <summary>
    /// Declaring the absolute tolerance pin lets GetTolerance read a user-set tolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Mesh> meshes);
      access.GetItem(1, out Point3d point);
      access.GetItem(2, out bool strict);
      access.GetTolerance(out double tol);

      bool isIn = false;
      var indices = new List<Pear<int>>();
      // Indices count every slot, null ones included, so each reported index is a position in the
      // input twig.
      for (int i = 0; i < meshes.LeafCount; i++)
      {
        // The null check comes first, so IsPointInside is never called on an empty slot. Tolerance
        // and strictness are passed through to it unchanged.
        if (!meshes.NullAt(i) && meshes.ItemAt(i).IsPointInside(point, tol, strict))
        {
          isIn = true;
          indices.Add(Pear<int>.Create(i, meshes.MetaAt(i)));
        }
      }

      access.SetItem(0, isIn);
      access.SetTwig(1, Garden.TwigFromPears(indices));
    }
  }
}
