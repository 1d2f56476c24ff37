using Rhino.Geometry;
using Clipper2Lib;

namespace Grasshopper2.Geometry.Clipper;

/// <summary>
/// One output path of a rolling ball region.
/// </summary>
sealed class LoopPlan
{
  public LoopPlan(bool isHole, int outer, PlanSegment[] segments)
  {
    IsHole = isHole;
    Outer = outer;
    Segments = segments;
  }

  public bool IsHole { get; }

  /// <summary>The index of the outer loop a hole belongs to, or -1 for an outer loop.</summary>
  public int Outer { get; }

  public PlanSegment[] Segments { get; }
}

/// <summary>
/// The rolling ball engine, with the resulting paths mapped back onto their own geometry.
/// </summary>
static class RollingBallPipeline
{
  /// <summary>Scaling units per tolerance.</summary>
  const double UnitsPerTolerance = 1000;

  public static LoopPlan[] Plan(
    IReadOnlyList<IReadOnlyList<(double t, bool vertex, Point2d p)>> curves,
    ICurveEvaluator evaluator,
    double radius,
    double tolerance,
    CancellationToken token) => Plan(curves, evaluator, radius, tolerance, null, token, out _);

  public static LoopPlan[] Plan(
    IReadOnlyList<IReadOnlyList<(double t, bool vertex, Point2d p)>> curves,
    ICurveEvaluator evaluator,
    double radius,
    double tolerance,
    Point2d? start,
    CancellationToken token) => Plan(curves, evaluator, radius, tolerance, start, token, out _);

  /// <summary>
  /// Plan, and keep the second pass's provenance so the regions themselves can be built afterwards.
  /// </summary>
  internal static LoopPlan[] Plan(
    IReadOnlyList<IReadOnlyList<(double t, bool vertex, Point2d p)>> curves,
    ICurveEvaluator evaluator,
    double radius,
    double tolerance,
    Point2d? start,
    CancellationToken token,
    out Provenance provenance)
  {
    provenance = null;
    var vertices = new VertexTable();
    var paths = new PathsDiscrete();
    var scale = ChooseScale(curves, tolerance);

    for (var c = 0; c < curves.Count; c++)
    {
      token.ThrowIfCancellationRequested();
      var samples = curves[c];
      // Curves with fewer than three samples cannot enclose area and are skipped, so they get no
      // vertex ids.
      if (samples.Count < 3)
        continue;

      // Each scaled point carries its source id, the first id plus its sample index, so offset
      // output can be traced back to curve and t.
      var first = vertices.AddCurve(c, samples);
      var path = new PathDiscrete(samples.Count);
      for (var i = 0; i < samples.Count; i++)
        path.Add(new PointDiscrete(samples[i].p.X * scale, samples[i].p.Y * scale, first + i));
      paths.Add(path);
    }
    if (paths.Count == 0)
      return Array.Empty<LoopPlan>();

    var steps = new List<OffsetStep>();

    // First pass: erode by the radius. If nothing survives, the ball fits nowhere and the result
    // is empty.
    steps.Add(Offset(0, -radius, paths, scale, vertices, token, out var eroded));
    if (steps[0].Output.Count == 0)
      return Array.Empty<LoopPlan>();

    var seeds = steps[0].Output;
    if (start is not null)
    {
      // The start point and the radius are scaled into Clipper units before the reachability test.
      seeds = Reachable(eroded, new Point2d(start.Value.X * scale, start.Value.Y * scale), radius * scale);
      if (seeds.Count == 0)
        return Array.Empty<LoopPlan>();
    }

    // Second pass: grow back by the radius from the surviving seeds, which rounds off every
    // concave corner the ball could not enter.
    steps.Add(Offset(1, radius, seeds, scale, vertices, token, out var rolled));
    // Provenance is set only once both passes have run; every earlier return leaves it null.
    provenance = new Provenance(vertices, steps, scale);
    var rebuilder = new RegionRebuilder(provenance, evaluator, radius, tolerance);

    var loops = new List<LoopPlan>();
    // Top-level loops are outer loops, so the walk starts with no owning outer index.
    Collect(rolled, rebuilder, loops, -1, token);
    return loops.ToArray();
  }

  /// <summary>
  /// One offsetting step.
  /// </summary>
  static OffsetStep Offset(int index, double delta, PathsDiscrete input, double scale, VertexTable vertices, CancellationToken token, out PolyTree64 tree)
  {
    var output = new OffsetStep(index, delta, Strip(input, out var aliases));
    foreach (var (duplicate, previous, target, next) in aliases)
      output.AddAlias(duplicate, previous, target, next);

    // The 2 and 0 passed here are handed straight to ClipperOffset.
    var offset = new ClipperOffset(2, 0)
    {
      Vertices = vertices,
      Step = index,
      Token = token,
    };
    offset.AddPaths(output.Input, JoinType.Round, EndType.Polygon);
    tree = new PolyTree64();
    offset.Execute(delta * scale, tree);
    // A missing raw solution becomes an empty path set, so the step never holds null.
    output.SetRaw(offset.RawSolution ?? new PathsDiscrete());
    output.Output = Flatten(tree);
    return output;
  }

  /// <summary>
  /// A points' path with no repeats in it, and the ones that were removed.
  /// </summary>
  static PathsDiscrete Strip(PathsDiscrete input, out List<(long, long, long, long)> aliases)
  {
    aliases = new List<(long, long, long, long)>();
    var paths = new PathsDiscrete(input.Count);
    foreach (var path in input)
    {
      var path1 = new PathDiscrete(path.Count);
      for (var i = 0; i < path.Count; i++)
      {
        var p = path[i];
        // Consecutive points with equal integer coordinates are collapsed, and each removed id is
        // recorded as an alias so its lineage still resolves.
        if (path1.Count > 0 && path1[^1].X == p.X && path1[^1].Y == p.Y)
        {
          var next = path[(i + 1) % path.Count];
          aliases.Add((path1[^1].Id, next.Id, p.Id, next.Id));
        }
        else
          path1.Add(p);
      }
      // A closing point that repeats the first is removed too, repeatedly, until the ends differ.
      while (path1.Count > 1 && path1[0].X == path1[^1].X && path1[0].Y == path1[^1].Y)
      {
        var last = path1[^1];
        var prev = path1[^2];
        aliases.Add((prev.Id, path1[0].Id, prev.Id, last.Id));
        path1.RemoveAt(path1.Count - 1);
      }
      // Paths left with fewer than three distinct points are dropped.
      if (path1.Count >= 3)
        paths.Add(path1);
    }
    return paths;
  }

  /// <summary>
  /// Keeps only the components of the eroded boundary that lie within the radius of the start point,
  /// together with their holes and whatever is nested inside those.
  /// </summary>
  static PathsDiscrete Reachable(PolyTree64 eroded, Point2d start, double radius)
  {
    var paths = new PathsDiscrete();
    foreach (var child in eroded)
    {
      if (child is not PolyPath64 component || component.Polygon is null)
        continue;

      // Gathered up front, because the distance test works on whole components rather than single
      // loops.
      var holes = new List<PathDiscrete>();
      foreach (var node in component)
        if (node is PolyPath64 leaf && leaf.Polygon is not null)
          holes.Add(leaf.Polygon);

      // A component is kept when the start lies on its material or within the radius of its
      // nearest edge.
      if (DistanceToComponent(start, component.Polygon, holes) > radius)
        continue;

      paths.Add(component.Polygon);
      paths.AddRange(holes);

      // Islands nested inside the holes are tested again on their own against the same start.
      foreach (PolyPathBase node in component)
        foreach (PolyPathBase leaf in node)
          paths.AddRange(Reachable(Wrap(leaf), start, radius));
    }
    return paths;
  }

  /// <summary>
  /// A node and everything nested under it, as a tree in its own right.
  /// </summary>
  static PolyTree64 Wrap(PolyPathBase node)
  {
    var tree = new PolyTree64();
    if (node is PolyPath64 root && root.Polygon is not null)
    {
      var loop = tree.AddChild(root.Polygon);
      CopyChildren(node, loop);
    }
    return tree;
  }

  static void CopyChildren(PolyPathBase source, PolyPathBase target)
  {
    foreach (var child in source)
      if (child is PolyPath64 path && path.Polygon is not null)
        CopyChildren(path, target.AddChild(path.Polygon));
  }

  /// <summary>
  /// The least distance from a point to a component, which is zero when the point sits on the
  /// material.
  /// </summary>
  static double DistanceToComponent(Point2d point, PathDiscrete outer, List<PathDiscrete> holes)
  {
    // The point is rounded to the integer grid because the point-in-polygon test works on integer
    // coordinates.
    var sample = new PointDiscrete((long)Math.Round(point.X), (long)Math.Round(point.Y), 0);
    if (Clipper2Lib.Clipper.PointInPolygon(sample, outer) == PointInPolygonResult.IsOutside)
      return DistanceToPath(point, outer);
    foreach (var hole in holes)
      if (Clipper2Lib.Clipper.PointInPolygon(sample, hole) == PointInPolygonResult.IsInside)
        return DistanceToPath(point, hole);
    return 0;
  }

  static double DistanceToPath(Point2d point, PathDiscrete path)
  {
    var best = double.MaxValue;
    var count = path.Count;
    for (var i = 0; i < count; i++)
    {
      var a = path[i];
      var b = path[(i + 1) % count];
      var ax = (double)a.X;
      var ay = (double)a.Y;
      var dx = b.X - ax;
      var dy = b.Y - ay;
      var d2 = dx * dx + dy * dy;
      // A degenerate edge of near-zero length is measured to its first end. Otherwise the
      // projection is clamped to the segment.
      var t = d2 < 1e-24 ? 0 : Math.Max(0, Math.Min(1, ((point.X - ax) * dx + (point.Y - ay) * dy) / d2));
      var ex = ax + t * dx - point.X;
      var ey = ay + t * dy - point.Y;
      best = Math.Min(best, ex * ex + ey * ey);
    }
    return Math.Sqrt(best);
  }

  static PathsDiscrete Flatten(PolyPathBase node)
  {
    var paths = new PathsDiscrete();
    Flatten(node, paths);
    return paths;
  }

  static void Flatten(PolyPathBase node, PathsDiscrete paths)
  {
    if (node is PolyPath64 path && path.Polygon is not null)
      paths.Add(path.Polygon);
    foreach (PolyPathBase child in node)
      Flatten(child, paths);
  }

  static void Collect(PolyPathBase node, RegionRebuilder rebuilder, List<LoopPlan> loops, int outer, CancellationToken token)
  {
    token.ThrowIfCancellationRequested();

    var pending = outer;
    if (node is PolyPath64 path && path.Polygon is not null)
    {
      try
      {
        var segments = rebuilder.Rebuild(path.Polygon);
        // An outer loop that rebuilt to nothing ends the walk there, so its holes are not emitted.
        if (segments.Length == 0 && !node.IsHole)
          return; // Children of a loop that produced nothing carry no boundary either.
        if (segments.Length > 0)
        {
          var loop = new LoopPlan(node.IsHole, node.IsHole ? outer : -1, segments);
          loops.Add(loop);
          if (!node.IsHole)
            pending = OuterIndex(loops, loop);
        }
      }
      catch (InvalidOperationException ex)
      {
        Grasshopper2.Diagnostics.Logger.Add(ex, "Rolling ball: loop provenance could not be resolved.");
        // When provenance fails on an outer loop its subtree is skipped; when it fails on a hole,
        // its children are still visited.
        if (!node.IsHole)
          return;
      }
    }

    foreach (PolyPathBase child in node)
      Collect(child, rebuilder, loops, pending, token);
  }

  /// <summary>The index of a loop among the outer loops only, which is how <see cref="Region"/> counts them.</summary>
  static int OuterIndex(List<LoopPlan> loops, LoopPlan loop)
  {
    var index = -1;
    foreach (var candidate in loops)
    {
      if (!candidate.IsHole)
        index++;
      if (ReferenceEquals(candidate, loop))
        return index;
    }
    return index;
  }

  /// <summary>
  /// The scale to feed Clipper at.
  ///
  /// A fixed number of units per tolerance, capped so that no scaled coordinate exceeds 10^12.
  /// </summary>
  static double ChooseScale(IReadOnlyList<IReadOnlyList<(double t, bool vertex, Point2d p)>> curves, double tolerance)
  {
    // The extent starts at 1 so a tiny drawing can never push the ceiling above 1e12.
    var extent = 1.0;
    foreach (var curve in curves)
      foreach (var sample in curve)
      {
        var p = sample.p;
        extent = Math.Max(extent, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
      }
    var request = UnitsPerTolerance / tolerance;
    // Capping the scale at 1e12 divided by the extent keeps scaled coordinates within 1e12. For
    // example, with a tolerance of 0.001 the requested scale is 1e6, and an extent of 1e7 caps it
    // at 1e5.
    var ceiling = 1e12 / extent;
    return Math.Min(request, ceiling);
  }
}
