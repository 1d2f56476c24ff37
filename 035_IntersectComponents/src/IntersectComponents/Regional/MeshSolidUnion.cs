/*
 * Computes the solid union of a variable number of mesh inputs, each holding one mesh, and carries
 * the input metadata onto the results. The create and remove overrides let the user add mesh
 * inputs, and VariableParameterMaintenance keeps their names numbered. Process collects the
 * non-null meshes and warns about open ones. It then reads the tolerance from the tolerance pin
 * and passes the meshes to Rhino's boolean union. The index map that the union fills is used to
 * build the output pears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;

namespace IntersectComponents.Regional
{
  [IoId("00000000-ecb6-48da-8d19-8c0c58f66353")]
  [Author("ObleDor")]
  public sealed class MeshSolidUnion : Component, IPinCushion
  {
    public MeshSolidUnion() : base(new Nomen("Mesh Union", "Compute the solid union of several closed meshes.", "Intersect", "Operators", 10, Rank.Obscure)) { }
    public MeshSolidUnion(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var interval = new Interval(-3, 3);
      var plane = Plane.WorldXY;
      var p0 = Mesh.CreateFromBox(new Box(plane, interval, interval, interval), 1, 1, 1);
      interval = new Interval(-2.8, 2.8);
      // The plane turns about its own Z axis and then about its already rotated X axis, so the
      // second default box sits tilted inside the first and the two overlap.
      plane.Transform(Transform.Rotation(0.7853981633974483, plane.Origin)); plane.Transform(Transform.Rotation(0.7853981633974483, plane.XAxis, plane.Origin));
      var p1 = Mesh.CreateFromBox(new Box(plane, interval, interval, interval), 1, 1, 1);
      inputs.AddMesh("First Mesh", "M1", "First mesh for union.", Access.Item, Requirement.MustExist).Set(p0);
      inputs.AddMesh("Second Mesh", "M2", "Second mesh for union.", Access.Item, Requirement.MustExist).Set(p1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Result", "Un", "Solid union mesh result.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }
    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    /// <summary>
    /// At least one mesh input must remain, so the last one can't be removed.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input && Parameters.InputCount > 1;

    public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
    {
      if (side == Side.Input)
      {
        Parameters.AddInput(new MeshParameter(Nomen.Empty, Access.Item), index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      // Inputs are renamed after each change so that their nicknames continue the M1, M2 pattern
      // of the defaults.
      Parameters.AutoInputMaintenance("{ordinal} Mesh", "{ordinal} mesh for union.", "M{index}", i => i + 1, Requirement.MustExist);
    }

    protected override void Process(IDataAccess access)
    {
      var pears_mesh = new List<Pear<Mesh>>(access.CountIn);
      for (int i = 0; i < access.CountIn; i++)
      {
        var pear = default(Pear<Mesh>);
        access.GetPear(i, out pear);
        if (!(pear is null) && !(pear.Item is null))
        {
          if (!pear.Item.IsClosed)
          {
            access.AddWarning("Open Mesh", "Boolean results on open meshes may yield unexpected results.");
          }
          pears_mesh.Add(pear);
        }
      }

      double tolerance;
      access.GetTolerance(out tolerance);

      // When every input is null there is nothing to union, so an error is raised and the output
      // gets an empty twig.
      if (pears_mesh.Count == 0)
      {
        access.AddError("Insufficient Inputs", "At least one mesh is required for a union.");
        access.SetTwig(0, Garden.ITwigEmpty());
      }
      else
      {
        // A single mesh has nothing to combine with, so it is passed through unchanged with its
        // own metadata.
        var pear_input_meshes = pears_mesh.ToArray(); if (pear_input_meshes.Length == 1) { access.SetTwig(0, Garden.ITwigFromPears(pear_input_meshes)); return; }
        var input_meshes = new Mesh[pear_input_meshes.Length]; for (int i = 0; i < pear_input_meshes.Length; i++) { input_meshes[i] = pear_input_meshes[i].Item; }
        var options = new MeshBooleanOptions { Tolerance = tolerance, CancellationToken = access.Solution.Token };
        // The union call fills indices, which is then passed with the input pears to
        // BooleanMeta.PearsFromInputMap to build the output pears for the result meshes.
        var fail = Result.Success; var indices = default(int[][]);
        var result_meshes = Mesh.CreateBooleanUnion(input_meshes, options, ref fail, ref indices);
        // A cancelled solution leaves the output unset and adds no message.
        if (fail == Result.Cancel) { return; }
        // Failure raises only an error, while a null or empty result without failure outputs the
        // inputs unchanged.
        if (fail == Result.Failure) { access.AddError("Union Failure", "Something went wrong in the computation of the mesh union."); }
        else if (result_meshes.IsNullOrEmpty()) { access.SetTwig(0, Garden.ITwigFromPears(pear_input_meshes)); }
        else { access.SetTwig(0, Garden.TwigFromPears(BooleanMeta.PearsFromInputMap(result_meshes, pear_input_meshes, indices))); }
      }
    }
  }
}
