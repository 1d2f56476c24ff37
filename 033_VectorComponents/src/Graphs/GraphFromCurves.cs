/*
 * Builds a node-edge graph from two lists of curves: one-way curves give edges usable only from
 * start to end, and two-way curves give edges usable both ways. Process converts each input to a
 * Rhino curve and intersects every pair. It records the intersection parameters per curve and
 * gathers deduplicated intersection nodes in a list and a spatial tree that are kept in step.
 * SplitCurve then cuts each curve at its parameters and ApproximateCurve reduces each piece to
 * line segments. Segment ends are snapped onto existing nodes or create new ones before the edges
 * are emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Extensions;

namespace VectorComponents.Graphs
{
  /// <summary>
  /// Grasshopper component that converts a collection Rhino curves into a
  /// node-edge graph, where the curves become edges, the intersection points become
  /// nodes and the curve types determine whether the edges should be traversable in
  /// one or two directions .
  /// </summary>
  [GrasshopperIO.IoId("00000000-547b-4933-bd36-17e579c50c3a")]
  [Grasshopper2.Author("AlexS")]
  public sealed class GraphFromCurves : Grasshopper2.Components.Component, IPinCushion
  {
    public GraphFromCurves() : base(new Nomen("Graph From Curves", 
      "Create a node-edge graph from a collection of intersecting curves.", "Mesh", "Graph", 1, (Rank)10)) { }

    public GraphFromCurves(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var i1 = inputs.AddCurve("One-way Curves", "C1", "Curves which allow travel in their own direction only.", Access.Twig, Requirement.MayBeMissing);
      // The default one-way lines include two verticals, at x=-2 and x=2, running in opposite
      // directions, and all three cross the default radius-5 circle below.
      i1.Set(new IPear[]
      {
        Garden.Pear<Line>(new Line(new Point3d(-8.0, 0.0, 0.0), new Point3d(8.0, 0.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(-2.0, -7.0, 0.0), new Point3d(-2.0, 7.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(2.0, 7.0, 0.0), new Point3d(2.0, -7.0, 0.0))),
      });

      var i2 = inputs.AddCurve("Two-way Curves", "C2", "Curves which allow travel in both directions.", Access.Twig, Requirement.MayBeMissing);
      i2.Set(new IPear[]
      {
        Garden.Pear<Circle>(new Circle(Plane.WorldXY, 5.0)),
      });

      // If this optional value is missing, Process falls back to 0, which makes ApproximateCurve
      // use its own length-based tolerance.
      inputs.AddNumber("Approximation Tolerance", "At", "Optional tolerance to use when approximating curved segments.", new UiNumber(4, 0M, 0M, 0.1M), Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Graph", "Gf", "Node-edge graph from intersecting curves.");
    }

    public IEnumerable<Guid> SupportedPins
    {
      get
      {
        // AbsoluteTolerancePin.Id is the only pin identifier yielded.
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out var owen);
      access.GetITwig(1, out var twen);
      access.GetTolerance(out double tol);
      if (!access.GetItem(2, out double app))
        app = 0.0;
      if (owen == null)
        owen = Garden.ITwigEmpty();
      if (twen == null)
        twen = Garden.ITwigEmpty();

      // These capacities are only upper bounds, because curves that fail conversion are skipped.
      var nojection = owen.ItemCount + twen.ItemCount;
      var curves = new List<Curve>(nojection);
      var metas = new List<MetaData>(nojection);
      // curves, metas, owens and splits stay index-aligned because owens is appended only when
      // AddCurve succeeds; splits[k] gathers the cut parameters of curves[k].
      var owens = new List<bool>(nojection);
      var splits = new List<List<double>>(nojection);
      // Assigned only after the input checks; AddUniqueNode captures both, so it must not run
      // before they are set.
      SpatialTree<Point3d> nodeTree;
      List<Node> nodes;

      // Appends one converted input to the parallel lists; a false result tells the caller to skip
      // the direction flag, which keeps owens aligned with curves.
      bool AddCurve(IPear pear)
      {
        var crv = CurveBroker.ToRhinoCurve(pear.Item);
        if (crv == null)
        {
          access.AddWarning("Invalid Curve", "Unsupported curve type in input list. Will be ignored.");
          return false;
        }
        curves.Add(crv);
        metas.Add(pear.Meta);
        splits.Add(new List<double>());
        return true;
      }

      void AddUniqueNode(in int a, in int b, in double tA, in double tB)
      {
        // Parameters are recorded even when the node turns out to be a duplicate, so each curve is
        // still cut there.
        splits[a].Add(tA);
        splits[b].Add(tB);

        // The node sits halfway between the two curve points, which may differ by up to the
        // intersection tolerance.
        var pt = 0.5 * curves[a].PointAt(tA) + 0.5 * curves[b].PointAt(tB);

        // A negative index means no node lies within tol; nodes and nodeTree are appended
        // together, so tree indices equal node indices.
        if (nodeTree.NearestItem(pt, 0.0, tol) < 0)
        {
          nodes.Add(new Node(pt));
          nodeTree.Add(pt);
        }
      }

      if (owen != null)
      {
        foreach (var pear in owen.NonNullPears)
          if (AddCurve(pear))
            owens.Add(true);
      }
      if (twen != null)
      {
        foreach (var pear in twen.NonNullPears)
          if (AddCurve(pear))
            owens.Add(false);
      }

      if (curves.Count == 0)
      {
        access.AddError("Missing Curves", "At least one curve is required.");
        return;
      }

      nodes = new List<Node>();
      var edges = new List<Edge>();
      nodeTree = CommonTrees.Point3Tree();

      // Each unordered pair is tested once, so 4 curves give 6 tests, and no curve is intersected
      // with itself.
      for (int i = 0; i < curves.Count - 1; ++i)
        for (int j = i + 1; j < curves.Count; ++j)
        {
          var casts = Intersection.CurveCurve(curves[i], curves[j], tol, tol);
          foreach (var cast in casts)
          {
            // Point and overlap events both use the interval Min; an overlap also gets a node at
            // the far end of its interval.
            AddUniqueNode(in i, in j, cast.OverlapA.Min, cast.OverlapB.Min);
            if (cast.IsOverlap)
              AddUniqueNode(in i, in j, cast.OverlapA.Max, cast.OverlapB.Max);
          }
        }

      for (int i = 0; i < curves.Count; ++i)
      {
        foreach (var sub in SplitCurve(curves[i], splits[i], tol))
        {
          foreach (var seg in ApproximateCurve(in sub, app))
          {
            // The search radius is 10 times the intersection radius so that piece ends, taken from
            // the curve rather than from the averaged node, still snap to it; with tol 0.01 the
            // radius is 0.1.
            var fromIndex = nodeTree.NearestItem(seg.From, 0.0, 10.0 * tol);
            var toIndex = nodeTree.NearestItem(seg.To, 0.0, 10.0 * tol);

            // Free curve ends and approximation vertices that match no node become new nodes,
            // again added to the list and tree together.
            if (fromIndex < 0)
            {
              fromIndex = nodes.Count;
              nodeTree.Add(seg.From);
              nodes.Add(new Node(seg.From));
            }
            if (toIndex < 0)
            {
              toIndex = nodes.Count;
              nodeTree.Add(seg.To);
              nodes.Add(new Node(seg.To));
            }

            // Segments whose two ends snap to the same node are dropped; the flag is true for
            // two-way curves, and -1 gives the edge no attribute index.
            if (fromIndex != toIndex)
              edges.Add(new Edge(fromIndex, toIndex, !owens[i], -1));
          }
        }
      }

      var graph = new Graph(new Nodes(nodes.ToArray(), null), new Edges(edges.ToArray(), null));
      access.SetItem(0, graph);
    }

    /// <summary>
    /// Cuts a curve at its recorded parameters and yields it whole when there are none; the
    /// caller's list is sorted and pruned in place.
    /// </summary>
    private static IEnumerable<Curve> SplitCurve(Curve curve, List<double> ts, double tolerance)
    {
      if (ts == null || ts.Count == 0)
      {
        yield return curve;
        yield break;
      }

      ts.Sort();
      // Walking backward keeps earlier indices valid while removing. A parameter is dropped if its
      // NumbersBetween count to its predecessor is below 64, or if its point lies within tolerance
      // of the predecessor's point, so sorted {1.0, 1.0, 2.0} becomes {1.0, 2.0}.
      for (int i = ts.Count - 1; i > 0; --i)
      {
        if (ts[i].NumbersBetween(ts[i - 1]) < 64ul ||
            curve.PointAt(ts[i]).DistanceTo(curve.PointAt(ts[i - 1])) < tolerance)
          ts.RemoveAt(i);
      }

      foreach (var seg in curve.Split(ts))
      {
        // Null or invalid pieces are not yielded.
        if (seg != null && seg.IsValid)
          yield return seg;
      }
    }

    /// <summary>
    /// A linear curve becomes one chord and a polyline keeps its own segments; anything else is
    /// approximated one polycurve segment at a time.
    /// </summary>
    private static Line[] ApproximateCurve(in Curve curve, in double tolerance)
    {
      if (curve.IsLinear())
      {
        var line = new Line(curve.PointAtStart, curve.PointAtEnd);
        return new Line[] { line };
      }
      
      if (curve.TryGetPolyline(out var polyline))
        return polyline.GetSegments();

      // A tolerance below 1E-06, including the default 0, is replaced by a tenth of the curve
      // length, e.g. 3.14 for a curve of length 31.4.
      var tol = tolerance < 1E-06 ? curve.GetLength() * 0.1 : tolerance;

      var segments = new Curve[] { curve };

      if (curve is PolyCurve polyCurves)
        segments = polyCurves.Explode();

      var lines = new List<Line>(64);
      foreach (var crv in segments)
      {
        // Arguments are the tolerance, a quarter-turn angle tolerance, a minimum segment length of
        // 10*tol and a maximum length of 0; a null result adds nothing.
        var approx = crv.ToPolyline(tol, Math.PI * 0.5, 10 * tol, 0.0);
        if (approx != null)
          lines.AddRange(approx.ToPolyline().GetSegments());
      }

      return lines.ToArray();
    }
  }
}
