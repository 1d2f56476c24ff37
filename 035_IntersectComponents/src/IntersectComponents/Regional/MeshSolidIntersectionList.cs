/*
 * Finds the volume common to every mesh in one twig by folding a boolean intersection along the
 * list. The running result starts as the first non-null mesh and is intersected with each
 * following mesh in turn, stopping early on cancellation, failure or an empty step. The final
 * pieces all carry the metadata common to every input, when there is any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Regional;
[IoId("00000000-73d8-4782-a98a-a2efbf725f0c")]
[Author("ObleDor")]
public sealed class MeshSolidIntersectionList : Component, IPinCushion
{
  public MeshSolidIntersectionList()
    : base(new Nomen("Mesh Intersection List", "Compute the volume shared by every mesh in a list of closed meshes.", "Intersect", "Operators", 10, Rank.Normal)) { }

  public MeshSolidIntersectionList(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    Mesh inputBoxMesh = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-12, 1), new Interval(-6, 6), new Interval(-6, 6)), 10, 10, 10);
    Mesh inputSphereMesh = Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 10, 10);

    inputs.AddMesh("Meshes", "Ms", "Meshes to intersect.", Access.Twig).Set([inputBoxMesh, inputSphereMesh]);
  }

  protected override void AddOutputs(OutputAdder outputs) => outputs.AddMesh("Result", "Ms", "Volume shared by all input meshes.");

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Mesh> meshes);
    access.GetTolerance(out double tolerance);

    // Nulls are dropped first, so the index i used in the loop and in the failure message counts
    // only non-null meshes.
    Pear<Mesh>[] pears = meshes.NonNullPears.ToArray();
    for (int i = 0; i < pears.Length; i++)
    {
      if (!pears[i].Item.IsClosed)
        access.AddWarning("Open Mesh", "Boolean results on open meshes may yield unexpected results.");
    }

    if (pears.IsNullOrEmpty())
    {
      access.AddError("Insufficient Meshes", "At least one mesh is required for an intersection.");
      access.SetTwig(0, Garden.ITwigEmpty());
      return;
    }

    // A single mesh is its own intersection and is output with its metadata.
    if (pears.Length == 1)
    {
      access.SetTwig(0, Garden.ITwigFromPears(pears));
      return;
    }

    MeshBooleanOptions options = new()
    {
      Tolerance = tolerance,
      CancellationToken = access.Solution.Token
    };

    Mesh[] currentResult = new Mesh[] { pears[0].Item };
    // currentResult may hold several pieces after a step, and all of them are intersected with the
    // next mesh together; for meshes A, B and C, the loop computes A∩B and then (A∩B)∩C.
    for (int i = 1; i < pears.Length; i++)
    {
      Mesh[] inputMesh = new Mesh[] { pears[i].Item };
      Mesh[] result = Mesh.CreateBooleanIntersection(currentResult, inputMesh, options, out Rhino.Commands.Result cancel);

      if (cancel == Rhino.Commands.Result.Cancel)
        return;

      if (cancel == Rhino.Commands.Result.Failure)
      {
        access.AddError("Intersection Failure", $"Something went wrong while intersecting mesh '{i}' with the meshes before it.");
        return;
      }

      // Once nothing is shared, later meshes cannot add volume back, so the loop stops with an
      // empty output.
      if (result.IsNullOrEmpty())
      {
        access.SetTwig(0, Garden.ITwigEmpty());
        return;
      }
      currentResult = result;
    }

    MetaData[] metaData = null;
    // Metadata is attached only when CommonMeta finds some across the whole list; each result
    // piece then receives that value.
    MetaData commonMeta = BooleanMeta.CommonMeta(pears);
    if (commonMeta != null)
    {
      metaData = new MetaData[currentResult.Length];
      metaData.SetAll(commonMeta);
    }

    access.SetTwig(0, currentResult, metaData);
  }
}
