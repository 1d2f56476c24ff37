/*
 * Computes the volume shared by two groups of solids. Process turns each input into a list of
 * pears and a matching list of Breps, whether it arrives as an item or a twig. Null Breps are
 * dropped, and if one side is left empty the other side's pears pass through unchanged. Otherwise
 * RhinoCommon's Boolean intersection runs at the document tolerance, and meta from every
 * contributing pear is merged onto each result piece.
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

[IoId("00000000-ebe9-43ca-9a01-ac1091561392")]
[Author("ObleDor")]
public sealed class SolidIntersection : Component
{
    public SolidIntersection()
      : base(new Nomen("Solid Intersection",
                       "Compute the solid intersection between two surfaces.",
                       "Intersect", "Operators"))
    { }

    public SolidIntersection(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var parA = inputs.AddSurface("Surface A", "SA", "First surface for intersection.", Access.Item, Requirement.MustExist)
                       .Set(new Box(Plane.WorldXY,
                            new Interval(-5.0, 5.0), new Interval(-5.0, 5.0), new Interval(0.0, 0.5)));

      // The default B is a 2 by 2 by 6 box whose plane normal leans along (1, 2, 5) and which is
      // centred on the origin. It pierces the 10 by 10 default plate, so the default result is the
      // short tilted prism inside the plate.
      var parB = inputs.AddSurface("Surface B", "Sb", "Second surface for intesection.", Access.Item, Requirement.MustExist)
                       .Set(new Box(new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(1.0, 2.0, 5.0)),
                                    new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), new Interval(-3.0, 3.0)));

      parA.AccessVariability = AccessVariability.None;
      parB.AccessVariability = AccessVariability.None;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Result", "Sf", "Remaining surfaces.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      IPear[] pearsA = null;
      Brep[] breps_a = null;
      // Pears and Breps are built in the same order because meta is read from the pears later,
      // while the geometry comes from the Breps.
      if (access.AccessIn(0) == Access.Item)
      {
        _ = access.GetIPear(0, out var a);
        pearsA = new[] { a };
        breps_a = new[] { SurfaceBroker.ToBrep(a.Item) };
      }
      else
      {
        _ = access.GetITwig(0, out var twig);
        pearsA = twig.NonNullPears.ToArray();
        breps_a = pearsA.Convert(p => SurfaceBroker.ToBrep(p.Item));
      }

      IPear[] pearsB = null;
      Brep[] breps_b = null;
      if (access.AccessIn(1) == Access.Item)
      {
        _ = access.GetIPear(1, out var b);
        pearsB = new[] { b };
        breps_b = new[] { SurfaceBroker.ToBrep(b.Item) };
      }
      else
      {
        _ = access.GetITwig(1, out var twig);
        pearsB = twig.NonNullPears.ToArray();
        breps_b = pearsB.Convert(p => SurfaceBroker.ToBrep(p.Item));
      }

      _ = access.GetTolerance(out double tol);

      // Only the Brep arrays are filtered. The pear arrays keep every non-null pear, so a
      // pass-through branch below emits all of the other side's pears, including any whose
      // conversion failed.
      breps_a = breps_a.RemoveAll(b => b == null);
      breps_b = breps_b.RemoveAll(b => b == null);

      // If both sides are empty nothing is written; if only one side is empty, the other side's
      // input is returned as it came in.
      if (breps_a.IsNullOrEmpty())
      {
        if (breps_b.IsNullOrEmpty())
        {
          return;
        }

        access.SetTwig(0, Garden.ITwigFromPears(pearsB));
      }
      else if (breps_b.IsNullOrEmpty())
      {
        access.SetTwig(0, Garden.ITwigFromPears(pearsA));
      }
      else
      {
        var result = Brep.CreateBooleanIntersection(breps_a, breps_b, tol);
        // A null or empty intersection, as when the solids do not overlap, leaves the output
        // unset.
        if (result.IsNullOrEmpty())
        {
          return;
        }

        MetaData metadata = null;
        // Meta is folded over A's pears, then B's. The first meta found is taken as is, and each
        // later one is merged into it with Keep behaviour. For example, if only A carries meta, it
        // is used alone; if both do, the result is Merge(Keep, [A, B]).
        foreach (var pear in pearsA.Chain(pearsB))
        {
          if (pear.HasMeta())
          {
            if (metadata == null)
            {
              metadata = pear.Meta;
            }
            else
            {
              var metaList = new[] { metadata, pear.Meta };
              metadata = MetaData.Merge(MergeBehaviour.Keep, metaList);
            }
          }
        }
        MetaData[] metadatas_out = null;
        if (metadata != null)
        {
          metadatas_out = new MetaData[result.Length];
          metadatas_out.SetAll(metadata);
        }
        access.SetTwig(0, result, metadatas_out);
      }
    }
  }
