/*
 * Finds the edges of a surface, Brep or SubD that pass within the absolute tolerance of a point.
 * The tolerance comes from the pin offered through IPinCushion. The local Coincident test finds
 * the nearest point on each candidate curve and compares its distance to the tolerance. Matching
 * curves and their indices go into paired lists, which the shared default case writes out.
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
[IoId("00000000-6ef4-48d2-974f-7943ab84cf19")]
public sealed class EdgesFromPoints : Component, IPinCushion {

  public EdgesFromPoints() : base(new Nomen("Edges From Point", "Find all surface edges coincident with a point.", "Surface", "Topology", 10, Rank.Normal)) { }
  public EdgesFromPoints(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs) {
    inputs.AddSurface("Surface", "Sf", "Surface for edge search.", Access.Item)
      .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0), new Interval(0.0, 1.0)));
    inputs.AddPoint("Point", "Pt", "Point coincident with edges.", Access.Item)
      .Set(Point3d.Origin);
  }

  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddCurve("Edge curves", "Cr", "Found edge curves.", Access.Twig);
    outputs.AddInteger("Edge indices", "Ix", "Found edge indices.", Access.Twig);
  }

  /// <inheritdoc/>
  IEnumerable<Guid> IPinCushion.SupportedPins { get {
    // Only the absolute tolerance pin is offered; Process reads its value through GetTolerance.
    yield return AbsoluteTolerancePin.Id;
  } }

  protected override void Process(IDataAccess access) {
    // Read inputs.
    access.GetItem(0, out object csf);
    access.GetItem(1, out Point3d P);
    access.GetTolerance(out double T);

    // Store outputs.
    var crvs = new List<Curve>();
    var ixs = new List<int>();

    // Coincident returns false for a missing curve or a failed closest-point search. Otherwise,
    // with T = 0.01, a point 0.005 from the nearest spot on the edge matches and one 0.02 away
    // does not. The comparison is inclusive.
    bool Coincident(Curve? edge) {
      if (edge is null) {
        return false;
      }
      if (!edge.ClosestPoint(P, out double t)) {
        return false;
      }
      var point = edge.PointAt(t);
      return point.DistanceTo(P) <= T;
    }

    switch (SurfaceBroker.CastOrConvert(csf, out var srf, out var brp, out var sub)) {
      case SurfaceLikeType.Surf:
        var srfW = srf!.IsoCurve(IsoStatus.West);
        var srfE = srf.IsoCurve(IsoStatus.East);
        var srfS = srf.IsoCurve(IsoStatus.South);
        var srfN = srf.IsoCurve(IsoStatus.North);
        // Isocurves are added exactly as IsoCurve returned them. Their indices follow West 0,
        // South 1, East 2, North 3, though the output order is West, East, South, North.
        if (Coincident(srfW)) { crvs.Add(srfW!); ixs.Add(0); }
        if (Coincident(srfE)) { crvs.Add(srfE!); ixs.Add(2); }
        if (Coincident(srfS)) { crvs.Add(srfS!); ixs.Add(1); }
        if (Coincident(srfN)) { crvs.Add(srfN!); ixs.Add(3); }
        goto default;
      case SurfaceLikeType.Brep:
        foreach (var edge in brp!.Edges) {
          if (Coincident(edge)) {
            // Brep edges are duplicated before output, whereas the converted SubD curve below is
            // added as it is.
            crvs.Add(edge.DuplicateCurve());
            ixs.Add(edge.EdgeIndex);
          }
        }
        goto default;
      case SurfaceLikeType.SubD:
        sub!.UpdateSurfaceMeshCache(false);
        foreach (var edge in sub.Edges) {
          // The curve is converted once and reused, so the curve that was tested is the same curve
          // that is returned.
          var crv = edge.ToNurbsCurve(true);
          if (Coincident(crv)) {
            crvs.Add(crv);
            ixs.Add((int) edge.Id);
          }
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
