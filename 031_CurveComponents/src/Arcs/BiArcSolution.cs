/*
 * Takes a start point and tangent and an end point and tangent, and asks BiArc for the primary and
 * alternate solution loci. Each locus comes back as a BiArcSegment whose Shape is written to the
 * matching curve output. The two loci are computed independently from the same four inputs. A
 * locus that comes back null leaves its output without a value and does not stop the other one
 * being set.
 */
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;

namespace CurveComponents.Arcs
{
  [Author("ExampleAuthor")]
  [IoId("00000000-56ad-430c-8853-98f63131802c")]
  public sealed class BiArcSolution : Component
  {
    public BiArcSolution()
      : base(new Grasshopper2.UI.Nomen("Bi-Arc Solution", "Compute the two loci on which all valid bi-arc transition points lie.", "Curve", "Conic", 50, Grasshopper2.UI.Rank.Normal))
    { }
    public BiArcSolution(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Defaults: start at the origin heading along +X, end at (1,1,0) heading along (1,-1,0).
      inputs.AddPoint("Start Point", "Pa", "Bi-arc start point.", Access.Item, Requirement.MayBeMissing).Set(Point3d.Origin);
      inputs.AddVector("Start Tangent", "Ta", "Bi-arc start tangent.", Access.Item, Requirement.MayBeMissing).Set(Vector3d.XAxis);
      inputs.AddPoint("End Point", "Pb", "Bi-arc end point.", Access.Item, Requirement.MayBeMissing).Set(new Point3d(1.0, 1.0, 0.0));
      inputs.AddVector("End Tangent", "Tb", "Bi-arc end tangent.", Access.Item, Requirement.MayBeMissing).Set(new Vector3d(1.0, -1.0, 0.0));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Primary Locus", "L1", "Linear or arc-shaped locus for the family of primary bi-arc solutions.", Access.Item);
      outputs.AddCurve("Alternate Locus", "L2", "Arc-shaped locus for the family of alternate bi-arc solutions. This is only defined if the primary locus is not linear.", Access.Item);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d pointA);
      access.GetItem(1, out Vector3d tangentA);
      access.GetItem(2, out Point3d pointB);
      access.GetItem(3, out Vector3d tangentB);

      BiArcSegment primaryLocus = BiArc.CreateSolutionLocusPrimary(pointA, tangentA, pointB, tangentB);
      BiArcSegment alternateLocus = BiArc.CreateSolutionLocusAlternate(pointA, tangentA, pointB, tangentB);

      // The null checks keep a missing locus from being dereferenced. Only non-null results set an
      // output, so L2 can stay empty while L1 is filled.
      if (primaryLocus is not null)
        access.SetItem(0, primaryLocus.Shape);
      if (alternateLocus is not null)
        access.SetItem(1, alternateLocus.Shape);
    }
  }
}
