/*
 * Keeps the edges of a surface, Brep or SubD whose length lies within a range, or outside it when
 * the limits are given in reverse order. Process reads the shape and the two limits and resolves
 * the shape through SurfaceBroker. It then passes each candidate edge to the local Measure
 * function, which adds a copied curve and its index to two parallel lists. The shared default case
 * writes both lists out as twigs.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Breps;

[Author("JaneDoe")]
[IoId("00000000-94f7-40b0-8d06-e7aeada00338")]
public sealed class EdgesFromLength : Component {

  public EdgesFromLength() : base(new Nomen("Edges From Length", "Find all surface edges whose length falls within given limits.", "Surface", "Topology", 10, Rank.Normal)) { }
  public EdgesFromLength(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs) {
    inputs.AddSurface("Surface", "Sf", "Surface for edge search.", Access.Item)
      .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0), new Interval(0.0, 1.0)));
    inputs.AddNumber("Lower", "L-", "Lower length limit. When the lower limit exceeds the upper limit, lengths that fall between the limits are omitted instead.", Access.Item)
      .Set(0.0);
    inputs.AddNumber("Upper", "L+", "Upper length limit. When the upper limit is shorter than the lower limit, lengths that fall between the limits are omitted instead.", Access.Item)
      .Set(1.0);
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

    // Measure holds the filter rule. With L0=0 and L1=1, an edge of length 0.5 is kept and one of
    // length 2 is not. With L0=3 and L1=1, lengths of 3 or more and of 1 or less are kept, while
    // 1.5 is dropped. When the two limits are equal, neither branch runs and no edge is kept.
    void Measure(Curve? edge, int index) {
      if (edge is null) {
        return;
      }

      double L = edge.GetLength();
      if (L0 < L1) {
        if (L >= L0 && L <= L1) {
          // The curve and its index are added together, so the two outputs stay paired item for
          // item.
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

    // Each supported case jumps to default to write its lists. An unsupported input reports an
    // error and sets no outputs.
    switch (SurfaceBroker.CastOrConvert(csf, out var srf, out var brp, out var sub)) {
      case SurfaceLikeType.Surf:
        // A plain surface has four boundary isocurves, numbered West 0, South 1, East 2, North 3.
        // A null isocurve is skipped by Measure.
        Measure(srf!.IsoCurve(IsoStatus.West), 0);
        // Edges are checked in the order West, East, South, North, so matching isocurves come out
        // with indices in the order 0, 2, 1, 3.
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
        foreach (var edge in sub.Edges) {
          // SubD edges are measured as NURBS curves and reported by their Id, not by their
          // position in the edge list.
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
