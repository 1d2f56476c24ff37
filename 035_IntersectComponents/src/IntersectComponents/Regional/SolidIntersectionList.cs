/*
 * Intersects every solid in one list down to the volume they all share. Process converts the
 * non-null pears to Breps and keeps each pear beside its Brep. It rejects an empty list with an
 * error and returns a single solid unchanged. Otherwise it folds the list through repeated Boolean
 * intersections at the document tolerance. Meta common to the kept pears is attached to each
 * result piece.
 */
namespace IntersectComponents.Regional;

using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

[IoId("00000000-228f-4745-8ac9-3242b46bb5de")]
[Author("ObleDor")]
public sealed class SolidIntersectionList : Component
{
    public SolidIntersectionList()
      : base(new Nomen("Solid Intersection List",
                       "Compute the volume shared by every surface in a list of surfaces.",
                       "Intersect", "Operators", rank: Rank.Important))
    { }

    public SolidIntersectionList(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The fixed seed gives the same default boxes on every load. Because the plane is rotated in
      // place, b2 carries both random rotations and b1 only the first.
      var random = new Random(11);
      var plane = Plane.WorldXY;
      var x = new Interval(-5.0, 5.0);
      var y = new Interval(-2.0, 2.0);
      var z = new Interval(-1.0, 1.0);
      plane.Rotate(random.NextDouble(0.0, Math.PI), random.NextUnitVector3D());
      var b1 = new Box(plane, x, y, z);
      plane.Rotate(random.NextDouble(0.0, Math.PI), random.NextUnitVector3D());
      var b2 = new Box(plane, x, y, z);

      inputs.AddSurface("Surfaces", "Sf", "Surfaces to intersect.", Access.Twig, Requirement.MustExist)
            .Set(b1, b2);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Result", "Sf", "Volume shared by all input surfaces.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetITwig(0, out var surfaceTwig);
      _ = access.GetTolerance(out double tol);

      var allPears = new List<IPear>();
      var allBreps = new List<Brep>();
      // allPears and allBreps grow together, so index i in one always matches index i in the
      // other.
      foreach (var pear in surfaceTwig.NonNullPears)
      {
        var brep = SurfaceBroker.ToBrep(pear.Item);
        if (brep != null)
        {
          allPears.Add(pear);
          allBreps.Add(brep);
        }
      }

      var pears = allPears.ToArray();
      if (pears.Length == 0)
      {
        access.AddError("Invalid Input", "At least one surface is required for an intersection.");
        access.SetTwig(0, Garden.ITwigEmpty());
        return;
      }
      if (pears.Length == 1)
      {
        access.SetTwig(0, Garden.ITwigFromPears(pears));
        return;
      }

      // This is a left fold; four Breps give ((B0 ∩ B1) ∩ B2) ∩ B3. All pieces of a step are fed
      // to the next step together, and an empty step ends with an empty output, since no volume
      // can then be shared by all.
      var result = new[] { allBreps[0] };
      for (var i = 1; i < pears.Length; i++)
      {
        var combo = Brep.CreateBooleanIntersection(result, new[] { allBreps[i] }, tol);
        if (combo.IsNullOrEmpty())
        {
          access.SetTwig(0, Garden.ITwigEmpty());
          return;
        }
        result = combo;
      }

      Grasshopper2.Data.Meta.MetaData[] metadatas_out = null;
      // When BooleanMeta.CommonMeta returns meta for the kept pears, that meta is copied onto
      // every result piece; a null return leaves the pieces without meta.
      var commonMeta = BooleanMeta.CommonMeta(pears);
      if (commonMeta != null)
      {
        metadatas_out = new Grasshopper2.Data.Meta.MetaData[result.Length];
        metadatas_out.SetAll(commonMeta);
      }
      access.SetTwig(0, result, metadatas_out);
    }
}
