/*
 * Unions all meshes of one list input in a single Rhino boolean call, using the tolerance from the
 * tolerance pin and the solution's cancellation token. The non-null meshes are taken with their
 * metadata, and open ones cause a warning. The union's index map is passed with the input pears to
 * BooleanMeta.PearsFromInputMap so that the results are output as pears. A null or empty union
 * result raises an error and leaves the output unset.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Commands;
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
  [IoId("00000000-6CDC-4C2E-B401-94190A544682")]
  [Author("TorlaVio")]
  public sealed class MeshSolidUnionList : Component, IPinCushion
  {
    public MeshSolidUnionList() : base(new Nomen("Mesh Union List", "Compute the solid union of a list of closed meshes.", "Intersect", "Operators", 10, Rank.Obscure)) { }
    public MeshSolidUnionList(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var boxes = new Mesh[3];
      // A fixed seed makes the random rotations, and so the default boxes, the same every time the
      // component is created.
      var rng = new Random(5);
      var plane = Plane.WorldXY;
      var interval1 = new Interval(-5, 5);
      var interval2 = new Interval(-1, 1);
      var interval3 = new Interval(-0.5, 0.5);

      boxes[0] = Mesh.CreateFromBox(new Box(plane, interval1, interval2, interval3), 1, 1, 1);
      // Rotations build up on the same plane, so the third box carries both random rotations.
      plane.Rotate(rng.NextDouble(0, Math.PI), rng.NextUnitVector3D());
      boxes[1] = Mesh.CreateFromBox(new Box(plane, interval1, interval2, interval3), 1, 1, 1);
      plane.Rotate(rng.NextDouble(0, Math.PI), rng.NextUnitVector3D());
      boxes[2] = Mesh.CreateFromBox(new Box(plane, interval1, interval2, interval3), 1, 1, 1);

      inputs.AddMesh("Meshes", "Ms", "Meshes to union.", Access.Twig).Set(boxes);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Result", "Un", "Solid union mesh result.", Access.Twig);
    }
    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      var branches_input_mesh = default(Twig<Mesh>);
      access.GetTwig(0, out branches_input_mesh);

      double tol;
      access.GetTolerance(out tol);

      // Nulls are dropped here, so the pears and the mesh array built from them stay aligned index
      // by index for the index map.
      Pear<Mesh>[] pears_input_mesh = branches_input_mesh.NonNullPears.ToArray();
      if (pears_input_mesh.Length > 0)
      {
        for (var i = 0; i < pears_input_mesh.Length; i++)
        {
          if (!pears_input_mesh[i].Item.IsClosed)
          {
            access.AddWarning("Open Mesh", "Boolean results on open meshes may not be reliable.");
          }
        }
      }

      var input_mesh_array = pears_input_mesh.Convert(p => p.Item);
      var options = new MeshBooleanOptions { Tolerance = tol, CancellationToken = access.Solution.Token };
      var fail = Result.Success;
      var index_map = default(int[][]);
      // Even a single mesh goes through the union call, because this component has no pass-through
      // case.
      var result_meshes = Mesh.CreateBooleanUnion(input_mesh_array, options, ref fail, ref index_map);
      if (result_meshes.IsNullOrEmpty())
      {
        access.AddError("The mesh union failed.", "Something went wrong in the computation of the mesh union."); return;
      }
      access.SetTwig(0, Garden.TwigFromPears(BooleanMeta.PearsFromInputMap(result_meshes, pears_input_mesh, index_map)));
    }
  }
}
