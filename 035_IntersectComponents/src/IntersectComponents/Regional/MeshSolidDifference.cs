/*
 * Subtracts a set of cutter meshes from one base mesh and outputs the remaining solid pieces as
 * one twig. Process reads the base as a pear so that its metadata can travel with it. It reads the
 * cutters as an item or a twig, depending on the access the input is set to, then calls Rhino's
 * boolean difference with the solution tolerance and cancellation token. When the boolean returns
 * no pieces, a bounding-box test decides between an empty output and the unchanged base.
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
[IoId("00000000-a666-4398-9a29-978ae0c50c1c")]
[Author("ObleDor")]
public sealed class MeshSolidDifference : Component, IPinCushion
{
  internal const string OpenMeshWarning = "Boolean results on open meshes may yield unexpected results.";

  public MeshSolidDifference()
    : base(new Nomen("Mesh Difference", "Compute the solid difference by subtracting a set of meshes from a base mesh.", "Intersect", "Operators", 10, Rank.Normal)) { }

  public MeshSolidDifference(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // Base Mesh
    Mesh input_A = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-3, 3), new Interval(-3, 3), new Interval(0, 6)), 1, 1, 1);

    // Cutting Meshes
    Mesh[] input_B = new Mesh[8];

    // A box built with one face per side has eight topology vertices, its corners, which matches
    // the length of input_B; each cutter is a 2-unit cube centred on one corner.
    for (int i = 0; i < input_A.TopologyVertices.Count; i++)
    {
      Plane box_plane = Plane.WorldXY;
      box_plane.Origin = (Point3d)input_A.TopologyVertices[i];
      input_B[i] = Mesh.CreateFromBox(new Box(box_plane, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1)), 1, 1, 1);
    }

    inputs.AddMesh("Base Mesh", "Ma", "Mesh to subtract from.", Access.Item).Set(input_A);
    Parameter<Mesh> cutters = inputs.AddMesh("Cutters", "Mb", "Set of meshes to subtract.", Access.Twig).Set(input_B);
    // Lets the user switch Cutters between item and twig access, which is why Process checks
    // AccessIn(1) before reading it.
    cutters.AccessVariability = AccessVariability.ItemsAndTwigs;
  }
  protected override void AddOutputs(OutputAdder outputs) => outputs.AddMesh("Result", "Ms", "Solid difference mesh result.");

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetPear(0, out Pear<Mesh> baseMesh);
    if (baseMesh == null || baseMesh.Item == null)
    {
      access.AddError("Invalid Input", "A mesh is required to subtract from.");
      return;
    }

    Mesh[] cutters;
    if (access.AccessIn(1) == Access.Item)
    {
      access.GetItem(1, out Mesh cutter);
      // A null item yields no cutters rather than an error, so it reaches the pass-through case
      // below.
      cutters = cutter == null ? [] : [cutter];
    }
    else
    {
      access.GetTwig(1, out Twig<Mesh> twig);
      cutters = twig.NonNullItems.ToArray();
    }
    access.GetTolerance(out double tolerance);

    if (!baseMesh.Item.IsClosed)
      access.AddWarning("Open Mesh", OpenMeshWarning);
    for (int i = 0; i < cutters.Length; i++)
    {
      if (!cutters[i].IsClosed)
        access.AddWarning("Open Mesh", OpenMeshWarning);
    }

    // With nothing to subtract, the base pear is output unchanged, metadata included, without
    // running the boolean.
    if (cutters.Length == 0)
    {
      access.SetTwig(0, Garden.ITwigFromPears([baseMesh]));
      return;
    }

    MeshBooleanOptions options = new()
    {
      Tolerance = tolerance,
      CancellationToken = access.Solution.Token
    };
    Mesh[] input_A = [baseMesh.Item];

    Mesh[] result = Mesh.CreateBooleanDifference(input_A, cutters, options, out Rhino.Commands.Result cancel);
    // Cancellation leaves the output unset and adds no message.
    if (cancel == Rhino.Commands.Result.Cancel)
      return;

    if (cancel == Rhino.Commands.Result.Failure)
    {
      access.AddError("Difference Failure", "Something went wrong in the computation of the mesh difference.");
      return;
    }

    // If any cutter's bounding box overlaps the base's, the base counts as fully removed and the
    // output is empty; if none overlap, nothing was cut and the base passes through. For example,
    // a cutter centred at x=100 against the default base spanning -3..3 gives an invalid
    // intersection box, so the base is returned.
    if (result.IsNullOrEmpty())
    {
      BoundingBox baseBounds = baseMesh.Item.GetBoundingBox(true);
      foreach (Mesh cutter in cutters)
      {
        if (BoundingBox.Intersection(baseBounds, cutter.GetBoundingBox(true)).IsValid)
        {
          access.SetTwig(0, Garden.ITwigEmpty());
          return;
        }
      }

      access.SetTwig(0, Garden.ITwigFromPears([baseMesh]));
      return;
    }

    MetaData[] metaData = null;
    // Every result piece gets the base's metadata; without it, metaData stays null.
    if (baseMesh.HasMeta())
    {
      metaData = new MetaData[result.Length];
      metaData.SetAll(baseMesh.Meta);
    }

    access.SetTwig(0, result, metaData);
  }
}
