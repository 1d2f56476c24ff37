using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

// Rebuilds, from the pipeline steps, the exact geometry each raw edge of a step
// is offset from.
//
// An edge is offset from the input edge whose ids it carries, or, if that edge
// collapsed, the one recorded as its alias; an edge made by fanning a vertex is
// a circle around that vertex. Crossings are located where the edges they lie
// on intersect.
internal sealed class Provenance {
  /// <summary>
  /// Caches crossing locations and fan circles, because resolving either recurses through every
  /// earlier step.
  /// </summary>
  readonly Dictionary<long, Point2d> _located = new();
  readonly Dictionary<(int Step, long Centre), Primitive> _fans = new();

  public Provenance(
    VertexTable vertices, IReadOnlyList<OffsetStep> steps, double scale
  ) {
    Vertices = vertices;
    Steps = steps;
    Scale = scale;
  }

  public VertexTable Vertices { get; }
  public IReadOnlyList<OffsetStep> Steps { get; }
  public double Scale { get; }

  // What round `step` says of the piece from `p` to `q`.
  public Primitive Resolve(int step, PointDiscrete p, PointDiscrete q) {
    return OfRawEdge(step, RawEdgeOf(step, p, q));
  }

  public Primitive Resolve(int step, long p, long q) {
    var edges = CommonRawEdges(step, p, q);
    // Unlike the point overload, there is no nearest-edge fallback here: the ids must pick out
    // exactly one raw edge.
    if (edges.Count != 1) {
      throw new InvalidOperationException(
        $"Piece ({p},{q}) of step {step} lies on {edges.Count} raw edges.");
    }
    return OfRawEdge(step, edges[0]);
  }

  public long RawEdgeOf(int step, PointDiscrete p, PointDiscrete q) {
    var edges = CommonRawEdges(step, p.Id, q.Id);
    if (edges.Count == 1) {
      return edges[0];
    }
    // Either several raw edges contain both points or none does: take the one
    // that lies nearest the middle of the piece.
    var point = new Point2d(0.5 * (p.X + q.X) / Scale, 0.5 * (p.Y + q.Y) / Scale);
    // When no edge is shared, every raw edge of the step is searched.
    var starts = edges.Count > 1 ? edges : Steps[step].RawEdgeStarts;
    var nearest = 0L;
    var distance = double.MaxValue;
    var prim = default(Primitive);
    foreach(var start in starts) {
      var candidate = OfRawEdge(step, start);
      var d = Distance(candidate, point);
      if (d < distance) {
        distance = d;
        nearest = start;
        prim = candidate;
      }
    }
    // A result of 0 means nothing was found, including when the step has no raw edges at all.
    if (nearest == 0 || distance > Slack(prim, step)) {
      throw new InvalidOperationException(
        $"Piece ({p.Id},{q.Id}) of step {step} lies on no raw edge; " +
        $"nearest is {prim} at {distance}.");
    }
    return nearest;
  }

  List<long> CommonRawEdges(int step, long p, long q) {
    var forP = Candidates(step, p);
    var forQ = Candidates(step, q);
    var common = new List<long>(1);
    foreach(var start in forP) {
      // Skips duplicates, which appear when both candidate lists name the same edge twice.
      if (forQ.Contains(start) && !common.Contains(start)) {
        common.Add(start);
      }
    }
    return common;
  }

  // The edges a piece of round `step` may lie on. A raw vertex lies on the
  // edge that arrives at it and the one that leaves it; a crossing made in this
  // step lies on the two edges that cross.
  List<long> Candidates(int step, long id) {
    var prev = Steps[step];
    if (prev.IsRawVertex(id)) {
      // Edges are keyed by their start id, so the arriving edge starts at the predecessor and the
      // leaving edge starts at the vertex itself.
      return new List<long>(2) { prev.RawPrev(id), id };
    }
    var v = Vertices[id];
    if (v.Kind == VertexKind.Crossing && v.Step == step) {
      return new List<long>(2) { v.A, v.B };
    }
    throw new InvalidOperationException(
      $"Id {id} is neither a raw vertex of step {step} nor a crossing made in it.");
  }

  // One edge of round `step`, given the id it starts at.
  public Primitive OfRawEdge(int step, long start) {
    var v = Vertices[start];
    // An input vertex, or one inherited from an earlier step, starts a raw edge that follows the
    // input edge to its raw successor.
    if (v.Step != step || v.Kind == VertexKind.Source) {
      // Not made in this step: the edge runs along an input edge.
      return OfInputEdge(step, start, Steps[step].RawNext(start));
    }
    switch (v.Kind) {
      case VertexKind.EdgeStart:
        // An EdgeStart carries the ids of the input edge it was offset from in A and B.
        return OfInputEdge(step, v.A, v.B);
      case VertexKind.FanPoint:
        // The edge the fan replaced is now a circle: the one the input vertex
        // was fanned into.
        return FanCircle(step, v.Fan);
      case VertexKind.Scaffold:
        return FanCircle(step, v.A);
      case VertexKind.Joint:
        throw new NotSupportedException(
          "Only round joins carry provenance.");
      default:
        throw new InvalidOperationException(
          $"{v} does not start a raw edge.");
    }
  }

  public Primitive OfInputEdge(int step, long a, long b) {
    var delta = Steps[step].Delta;
    // Step 0 offsets the original curve, so each input edge is a straight line offset by delta.
    if (step == 0) {
      return Primitive.Line(a, b, delta);
    }
    // In later steps the input edge is a piece of the previous step's output. It is resolved there
    // and shifted by this step's delta; the point overload is preferred because it can fall back
    // to the nearest edge.
    var (ua, ub) = Steps[step].Unalias(a, b);
    if (Steps[step].TryInputPoint(a, out var p) &&
        Steps[step].TryInputPoint(b, out var q)) {
      return Resolve(step - 1, p, q).Shift(delta);
    }
    return Resolve(step - 1, ua, ub).Shift(delta);
  }

  // The circle around input vertex `centre` of round `step`.
  public Primitive CircleAround(int step, long centre) {
    return FanCircle(step, centre);
  }

  // The id the fans chain down to, or 0 if the vertex has no fan.
  public long FanRoot(long id) {
    var current = id;
    var hops = 0;
    // The cap of 64 hops ends the walk if Fan links form a cycle.
    while (Vertices[current].Fan != 0 && hops++ < 64) {
      current = Vertices[current].Fan;
    }
    return current == id ? 0 : current;
  }

  // The circle a vertex was fanned into.
  Primitive FanCircle(int step, long centre) {
    if (_fans.TryGetValue((step, centre), out var found)) {
      return found;
    }
    var result = ComputeFanCircle(step, centre);
    _fans[(step, centre)] = result;
    return result;
  }

  Primitive ComputeFanCircle(int step, long centre) {
    // A vertex that continues an older fan is a circle around that fan's
    // root, started in the step the root was fanned in.
    bool continues = Vertices[centre].Fan == 0 || !ContinuesOldFan(step, centre);

    long source = centre;
    int src = step;
    if (!continues) {
      var hops = 0;
      // Walks to the root, taking the step of the last vertex that still had a fan as the step the
      // circle started in.
      while (Vertices[source].Fan != 0 && hops++ < 64) {
        src = Vertices[source].Step;
        source = Vertices[source].Fan;
      }
    }

    double delta = Steps[src].Delta;
    // The radius starts at |delta| and grows by sign(delta). For example, delta -2 gives r=2 with
    // growth -1; a later step with delta -1 makes r=3.
    var result = Primitive.Circle(source, Math.Abs(delta), Math.Sign(delta));
    for (var i = src + 1; i <= step; i++) {
      result = result.Shift(Steps[i].Delta);
    }
    return result;
  }

  // Whether both input edges next to the vertex lie on circles around the
  // same fan root as the vertex itself.
  bool ContinuesOldFan(int step, long vertex) {
    if (step == 0) {
      return false;
    }
    var prev = Steps[step];
    if (!prev.IsInputVertex(vertex)) {
      return false;
    }
    var root = FanRoot(vertex);
    return
      OnFan(step, prev.InputPrev(vertex), vertex, root) &&
      OnFan(step, vertex, prev.InputNext(vertex), root);
  }

  bool OnFan(int step, long a, long b, long root) {
    var prev = Steps[step];
    var (ua, ub) = prev.Unalias(a, b);
    Primitive prim;
    // Catches only the failure to find a raw edge; other exceptions still propagate.
    try {
      prim = prev.TryInputPoint(a, out var p) &&
             prev.TryInputPoint(b, out var q)
        ? Resolve(step - 1, p, q)
        : Resolve(step - 1, ua, ub);
    } catch (InvalidOperationException) {
      // An edge that lies on no raw edge of the earlier step is not on the fan.
      return false;
    }
    // Roots are compared because the circle's centre may itself be a fanned vertex.
    return prim.IsCircle && FanRootOrSelf(prim.A) == root;
  }

  long FanRootOrSelf(long id) {
    var r = FanRoot(id);
    return r == 0 ? id : r;
  }

  // --- Locations ---------------------------------------------------------

  // Where a vertex lies in model units. A crossing is located where the two
  // edges it lies on intersect.
  public Point2d Locate(long id) {
    var v = Vertices[id];
    // Input vertices are stored in model units; every other kind is stored scaled by Scale.
    if (v.Kind == VertexKind.Source) {
      return v.Location;
    }
    if (v.Kind != VertexKind.Crossing) {
      return new Point2d(v.Location.X / Scale, v.Location.Y / Scale);
    }
    if (_located.TryGetValue(id, out var found)) {
      return found;
    }
    var p1 = OfRawEdge(v.Step, v.A);
    var p2 = OfRawEdge(v.Step, v.B);
    // The stored location chooses between two intersection points. It is also used when the edges
    // do not cross at one point.
    var hint = new Point2d(v.Location.X / Scale, v.Location.Y / Scale);
    var location = Intersect(p1, p2, hint);
    _located[id] = location;
    return location;
  }

  public Point2d ToModel(PointDiscrete pt)
    => new(pt.X / Scale, pt.Y / Scale);

  // How far a point of a step may lie from the edge it is taken to be on.
  public double Slack(Primitive prim, int step) {
    var delta = Math.Abs(Steps[step].Delta);
    // With delta 10 and Scale 1000, a point allows 2.51 and any other edge allows 0.204.
    return prim.IsPoint
      ? 0.25 * delta + 10.0 / Scale
      : 0.02 * delta + 4.0 / Scale;
  }

  public double Distance(Primitive prim, Point2d point) {
    if (prim.IsCircle) {
      var (c, r) = CircleOf(prim);
      return Math.Abs(Math.Sqrt(DistanceSquared(point, c)) - r);
    }
    var (p, d) = LineOf(prim);
    var w = point - p;
    // The 2D cross product with the unit direction gives the perpendicular distance.
    return Math.Abs(w.X * d.Y - w.Y * d.X);
  }

  public (Point2d Point, Vector2d Dir) LineOf(Primitive prim) {
    // These locations are used as stored, without dividing by Scale.
    var a = Vertices[prim.A].Location;
    var b = Vertices[prim.B].Location;
    var dir = b - a;
    // A and B must be at different locations, or this divides by zero.
    dir /= Math.Sqrt(dir.X * dir.X + dir.Y * dir.Y);
    // The direction turned clockwise, so a positive Value lies to the right of A->B.
    var normal = new Vector2d(dir.Y, -dir.X);
    return (a + normal * prim.Value, dir);
  }

  public (Point2d Centre, double Radius) CircleOf(Primitive prim) {
    return (Locate(prim.A), prim.Value);
  }

  public Point2d Intersect(Primitive p1, Primitive p2, Point2d hint) {
    if (!p1.IsCircle && !p2.IsCircle) {
      var (a, da) = LineOf(p1);
      var (b, db) = LineOf(p2);
      var det = da.X * db.Y - da.Y * db.X;
      // Parallel lines have no single crossing, so the hint is returned.
      if (Math.Abs(det) < 1e-14) {
        return hint;
      }
      var d = b - a;
      // Solves a + da*s = b + db*t using 2D cross products.
      var s = (d.X * db.Y - d.Y * db.X) / det;
      return a + da * s;
    }
    if (p1.IsCircle && p2.IsCircle) {
      var (ca, ra) = CircleOf(p1);
      var (cb, rb) = CircleOf(p2);
      return Nearest(CircleCircle(ca, ra, cb, rb), hint);
    }
    var (line, circle) = p1.IsCircle ? (p2, p1) : (p1, p2);
    var (point, dir) = LineOf(line);
    var (centre, radius) = CircleOf(circle);
    return Nearest(LineCircle(point, dir, centre, radius), hint);
  }

  static Point2d Nearest(Point2d[] candidates, Point2d hint) {
    if (candidates.Length == 0) {
      return hint;
    }
    var best = candidates[0];
    var d = DistanceSquared(best, hint);
    for (var i = 1; i < candidates.Length; i++) {
      var d2 = DistanceSquared(candidates[i], hint);
      if (d2 < d) {
        best = candidates[i];
        d = d2;
      }
    }
    return best;
  }

  public static double DistanceSquared(Point2d a, Point2d b) {
    var dx = a.X - b.X;
    var dy = a.Y - b.Y;
    return dx * dx + dy * dy;
  }

  // Where a line meets a circle; the foot of the perpendicular from the centre
  // when they do not meet.
  static Point2d[] LineCircle(Point2d o, Vector2d u, Point2d c, double r) {
    var oc = c - o;
    var t = oc.X * u.X + oc.Y * u.Y;
    var foot = o + u * t;
    var h2 = r * r - DistanceSquared(foot, c);
    // A line that misses or just touches the circle yields only the foot of the perpendicular.
    if (h2 < 0) {
      return new[] { foot };
    }
    var h = Math.Sqrt(h2);
    return new[] { foot + u * h, foot - u * h };
  }

  static Point2d[] CircleCircle(Point2d c1, double r1, Point2d c2, double r2) {
    var d = Math.Sqrt(DistanceSquared(c1, c2));
    // Concentric circles yield no points, so Nearest falls back to the hint.
    if (d < 1e-14) {
      return Array.Empty<Point2d>();
    }
    // Distance from c1 to the chord along the centre line. With c1=(0,0), c2=(8,0) and both radii
    // 5, a=4 and h=3, giving (4,±3).
    var a = (r1 * r1 - r2 * r2 + d * d) / (2 * d);
    var h2 = r1 * r1 - a * a;
    var ex = (c2 - c1) / d;
    var mid = c1 + ex * a;
    // Circles that do not meet yield the point on the centre line.
    if (h2 < 0) {
      return new[] { mid };
    }
    var h = Math.Sqrt(h2);
    var ey = new Vector2d(-ex.Y, ex.X);
    return new[] { mid + ey * h, mid - ey * h };
  }
}
