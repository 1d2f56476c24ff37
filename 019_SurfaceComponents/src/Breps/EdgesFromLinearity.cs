/*
 * Keeps the edges of a surface, Brep or SubD whose deviation from straightness lies within a
 * range, or outside it when the limits are reversed. Measure samples each edge, fits a line
 * through the samples and takes the largest distance from any sample to that line as the
 * deviation. It then applies the same in-range or out-of-range rule as the length filter. Matching
 * curves and their indices go into paired lists, which the default case writes out.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Breps;

[Author("JaneDoe")]
[IoId("00000000-77b7-42aa-9bd8-dbc718ebeb7e")]
public sealed class EdgesFromLinearity : Component {

  public EdgesFromLinearity() : base(new Nomen("Edges From Linearity", "Find all surface edges which are linear within tolerance.", "Surface", "Topology", 10, Rank.Obscure)) { }
  public EdgesFromLinearity(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs) {
    inputs.AddSurface("Surface", "Sf", "Surface for edge search.", Access.Item)
      .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0), new Interval(0.0, 1.0)));
    inputs.AddNumber("Lower Limit", "L-", "Lower deviation limit. When the lower limit exceeds the upper limit, linearities that fall between the limits are omitted instead.", Access.Item)
      .Set(0.0);
    inputs.AddNumber("Upper Limit", "L+", "Upper deviation limit. When the upper limit is smaller than the lower limit, linearities that fall between the limits are omitted instead.", Access.Item)
      .Set(0.1);
  }

  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddCurve("Edge curves", "Cr", "Found edge curves.", Access.Twig);
    outputs.AddInteger("Edge indices", "Ix", "Found edge indices.", Access.Twig);
  }

  protected override void Process(IDataAccess access) {
    // Read inputs.
    access.GetItem(0, out object csf);
    access.GetItem(1, out double L0);
    access.GetItem(2, out double L1);

    // Store outputs.
    var crvs = new List<Curve>();
    var ixs = new List<int>();

    void Measure(Curve? edge, int index) {
      if (edge is null) {
        return;
      }

      // Sets how finely each edge is sampled. Deviation is measured only at the sampled points, so
      // a bulge falling between samples is not seen.
      const int count = 32;
      var points = edge.SampleSpans(count);
      // An edge through which no line can be fitted is skipped and reported with no deviation at
      // all.
      if (!Line.TryFitLineToPoints(points, out var line)) {
        return;
      }

      double L = 0.0;
      foreach (var point in points) {
        // Passing false measures each distance to the unbounded fitted line rather than to a
        // finite segment, so only sideways offset counts.
        double dist = line.DistanceTo(point, false);
        // L starts at zero and keeps the largest distance, so a perfectly straight edge scores 0
        // and passes the default range of 0 to 0.1.
        L = Math.Max(L, dist);
      }

      // With reversed limits, for example 0.5 and 0.1, edges deviating by 0.5 or more or by 0.1 or
      // less are kept. With equal limits, no edge is kept.
      if (L0 < L1) {
        if (L >= L0 && L <= L1) {
          crvs.Add(edge.DuplicateCurve());
          ixs.Add(index);
        }
      }
      else if (L0 > L1) {
        if (L >= L0 || L <= L1) {
          crvs.Add(edge.DuplicateCurve());
          ixs.Add(index);
        }
      }
    }

    switch (SurfaceBroker.CastOrConvert(csf, out var srf, out var brp, out var sub)) {
      case SurfaceLikeType.Surf:
        // Isocurve indices match the other edge components: West 0, South 1, East 2, North 3.
        Measure(srf!.IsoCurve(IsoStatus.West), 0);
        Measure(srf.IsoCurve(IsoStatus.East), 2);
        Measure(srf.IsoCurve(IsoStatus.South), 1);
        Measure(srf.IsoCurve(IsoStatus.North), 3);
        goto default;
      case SurfaceLikeType.Brep:
        foreach (var edge in brp!.Edges) {
          Measure(edge, edge.EdgeIndex);
        }
        goto default;
      case SurfaceLikeType.SubD:
        sub!.UpdateSurfaceMeshCache(false);
        // SubD edges are converted to NURBS curves before sampling and are reported by their Id.
        foreach (var edge in sub.Edges) {
          Measure(edge.ToNurbsCurve(true), (int) edge.Id);
        }
        goto default;

      case SurfaceLikeType.None:
        access.AddError("Invalid Type", "This surface type is not supported.");
        return;
      default:
        access.SetTwig(0, Garden.TwigFromList(crvs));
        access.SetTwig(1, Garden.TwigFromList(ixs));
        return;
    }
  }
}
