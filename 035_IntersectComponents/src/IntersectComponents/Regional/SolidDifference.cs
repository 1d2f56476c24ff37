/*
 * Subtracts a set of solids from one base solid and outputs the remaining pieces. Process reads
 * the base pear and the subtrahend items, converts both to Breps through SurfaceBroker, drops
 * failed conversions and runs RhinoCommon's Boolean difference at the document tolerance. When
 * nothing valid is left to subtract, or no subtrahend's bounding box touches the base, the base
 * pear is passed through unchanged. Otherwise each resulting piece is written with the base pear's
 * meta.
 */
namespace IntersectComponents.Regional;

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

[IoId("00000000-29da-45c5-855f-259ec4fc1fac")]
[Author("ObleDor")]
public sealed class SolidDifference : Component
{
    public SolidDifference()
      : base(new Nomen("Solid Difference",
                       "Compute the solid difference by subtracting a set of surfaces from a base surface.",
                       "Intersect", "Operators"))
    { }

    public SolidDifference(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface to subtract from, i.e. the minuend.", Access.Item, Requirement.MustExist)
            .Set(new Box(Plane.WorldXY,
                              new Interval(-4.0, 4.0), new Interval(-4.0, 4.0), new Interval(0.0, 0.5)));

      // The default cutter is a slab 0.4 wide and 8 long, turned in plan along (2, 1, 0) and
      // spanning z from -1 to 1. It passes fully through the 0 to 0.5 thick default plate, so the
      // default result is the plate with a slanted slot removed.
      inputs.AddSurface("Subtrahends", "Sb", "Set of surfaces to subtract, i.e. the subtrahends", Access.Twig, Requirement.MustExist)
            .Set(new Box(new Plane(new Point3d(1.0, 0.0, 0.0),
                                   new Vector3d(2.0, 1.0, 0.0),
                                   new Vector3d(-1.0, 2.0, 0.0)),
                              new Interval(-0.2, 0.2), new Interval(-2.0, 6.0), new Interval(-1.0, 1.0)))
            .AccessVariability = AccessVariability.None;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Result", "Sf", "Remaining surfaces.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {  // General surface difference
      // Grab surface input
      _ = access.GetIPear(0, out var aPear);
      object[] items = null;
      // Both access modes end in a plain object array, so the conversion below does not depend on
      // how the subtrahends arrived; in twig mode null items are skipped.
      if (access.AccessIn(1) == Access.Item)
      {
        _ = access.GetItem(1, out object item);
        items = new object[] { item };
      }
      else
      {
        _ = access.GetITwig(1, out var twig);
        items = twig.NonNullItems.ToArray();
      }
      _ = access.GetTolerance(out double tol);

      var surfB = SurfaceBroker.ToBreps(items).ToArray();
      // Failed conversions come back as null and are removed so they never reach the Boolean call.
      surfB = surfB.RemoveAll(b => b == null);

      if (surfB.IsNullOrEmpty())
      {
        access.SetTwig(0, Garden.ITwigFromPears(new[] { aPear }));
        return;
      }

      var surfA = SurfaceBroker.ToBrep(aPear.Item);

      var breps = Brep.CreateBooleanDifference(new[] { surfA }, surfB, tol);
      if (breps.IsNullOrEmpty())
      {
        // Check if surfB actually intersected surfA
        var bbA = surfA.GetBoundingBox(true);
        // A null or empty difference can mean the cutters simply missed the base. Bounding boxes
        // separate that case: an invalid intersection box means that cutter cannot overlap the
        // base at all.
        var noIntersect = true;
        foreach (var sB in surfB)
        {
          var bbB = sB.GetBoundingBox(true);
          var intersection = BoundingBox.Intersection(bbA, bbB);
          if (intersection.IsValid)
          {
            noIntersect = false;
            break;
          }
        }

        if (noIntersect)
        {
          access.SetTwig(0, Garden.ITwigFromPears(new[] { aPear }));
        }
      }
      else
      {
        MetaData[] metas = null;
        if (aPear.HasMeta())
        {
          metas = new MetaData[breps.Length];
          // Each output piece is given the base pear's meta, so three pieces carry the same meta
          // three times.
          metas.SetAll(aPear.Meta);
        }
        access.SetTwig(0, breps, metas);
      }
    }
  }
