/*
 * Turns one closed offset loop back into plan segments. Classify sorts each loop edge by the
 * primitive it came from at the last offset step: a span along a curve, an arc around a centre, or
 * a point where the ball collapsed. Consecutive edges from the same source are merged into one
 * run, including across the loop's wrap. Absorb then removes, replaces, merges and bridges runs.
 * Junction fixes every shared end exactly, and Emit writes each run as a PlanSegment. Runs are
 * mutable and passed between these steps, so Junction must run before Emit, which reads the Start,
 * End, T0 and T1 that Junction sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Diagnostics;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper
{
  /// <summary>
  /// Turns the offset's loops back into plan segments. Each surviving edge either came
  /// from a curve, and becomes a span on it, or from the rolling ball, and becomes a
  /// true circular arc.
  /// </summary>
  internal sealed class RegionRebuilder
  {
    /// <summary>
    /// Answers every lookup here: vertex records, steps, primitives behind raw edges, and model
    /// positions. Classify, Absorb and Junction all read it at the last step.
    /// </summary>
    private readonly Provenance _provenance;
    private readonly ICurveEvaluator _curves;
    /// <summary>
    /// Scales every geometric threshold; most checks allow ten tolerances.
    /// </summary>
    private readonly double _tolerance;
    /// <summary>
    /// Read only by Validate, as part of its allowed deviation.
    /// </summary>
    private readonly double _radius;

    public RegionRebuilder(Provenance provenance, ICurveEvaluator curves, double radius,
                           double tolerance)
    {
      _provenance = provenance;
      _curves = curves;
      _radius = radius;
      _tolerance = tolerance;
    }

    /// <summary>One offset loop back as the plan's boundary.</summary>
    public PlanSegment[] Rebuild(PathDiscrete loop)
    {
      List<Run> runs = Absorb(Classify(loop));
      // An empty loop, or one whose runs were all absorbed, gives no segments.
      if (runs.Count == 0)
        return Array.Empty<PlanSegment>();
      // A single run closes on itself and has no junction to place, so Whole emits the full curve
      // or circle instead.
      if (runs.Count == 1)
        return Whole(runs[0]);

      // The modulo pairs the last run with the first, so after this loop every run has both Start
      // and End set.
      for (int i = 0; i < runs.Count; i++)
        Junction(runs[i], runs[(i + 1) % runs.Count]);

      var segments = new List<PlanSegment>(runs.Count);
      foreach (Run run in runs)
      {
        // Emit returns null for degenerate runs, so the result can be shorter than the run list.
        PlanSegment? segment = Emit(run);
        if (segment.HasValue)
          segments.Add(segment.Value);
      }
      return segments.ToArray();
    }

    /// <summary>The run sequence of one loop, for diagnostics.</summary>
    internal string Outline(PathDiscrete loop)
    {
      // Runs the same Classify and Absorb as Rebuild but places no junctions, so only ids and
      // centres are reported.
      List<Run> runs = Absorb(Classify(loop));
      var pieces = new List<string>(runs.Count);
      foreach (Run run in runs)
      {
        switch (run.Kind)
        {
          case RunKind.Span:
            pieces.Add(string.Format("Span({0}..{1})", run.FirstId, run.LastId));
            break;
          case RunKind.Arc:
            pieces.Add(string.Format("Arc({0})", run.Centre));
            break;
          default:
            pieces.Add(string.Format("Point({0})", run.Centre));
            break;
        }
      }
      return string.Join(" ", pieces);
    }

    /// <summary>
    /// The outline with each run's ends and its place on its curve, after the junctions
    /// have been placed. Diagnostic only.
    /// </summary>
    internal string Junctions(PathDiscrete loop)
    {
      List<Run> runs = Absorb(Classify(loop));
      // With a single run no junction is placed, and its Start and End stay at their default
      // values.
      if (runs.Count > 1)
      {
        for (int i = 0; i < runs.Count; i++)
          Junction(runs[i], runs[(i + 1) % runs.Count]);
      }

      var pieces = new List<string>(runs.Count);
      foreach (Run run in runs)
      {
        string span = string.Format("({0:F3},{1:F3})->({2:F3},{3:F3})",
          run.Start.X, run.Start.Y, run.End.X, run.End.Y);
        switch (run.Kind)
        {
          case RunKind.Span:
            pieces.Add(string.Format("Span({0}..{1} chords {2}-{3}/{4}-{5} T {6:F3}..{7:F3}) {8}",
              run.FirstId, run.LastId, run.FirstChord.Item1, run.FirstChord.Item2,
              run.LastChord.Item1, run.LastChord.Item2, run.T0, run.T1, span));
            break;
          case RunKind.Arc:
            pieces.Add(string.Format("Arc({0}) {1}", run.Centre, span));
            break;
          default:
            pieces.Add(string.Format("Point({0})", run.Centre));
            break;
        }
      }
      return string.Join("\n    ", pieces);
    }

    private List<Run> Classify(PathDiscrete loop)
    {
      // Only the last offset step is consulted, both for the raw edge and for its primitive.
      int lastStep = _provenance.Steps.Count - 1;
      var runs = new List<Run>();

      // The loop is closed, so n points give n edges, the last running from loop[n-1] back to
      // loop[0].
      int n = loop.Count;
      for (int i = 0; i < n; i++)
      {
        PointDiscrete a = loop[i];
        PointDiscrete b = loop[(i + 1) % n];
        long rawStart = _provenance.RawEdgeOf(lastStep, a, b);
        Primitive primitive = _provenance.OfRawEdge(lastStep, rawStart);

        Run candidate = ToRun(primitive, rawStart);
        Run last = runs.Count > 0 ? runs[runs.Count - 1] : null;
        // The edge continues the previous run. Only b is appended, because a is already that run's
        // last vertex.
        if (last != null && Same(last, candidate))
        {
          if (candidate.Kind == RunKind.Span)
          {
            // A span grows forward: its last id and last chord move to this edge's chord.
            last.LastId = primitive.B;
            last.LastChord = (primitive.A, primitive.B);
          }
          if (candidate.Kind == RunKind.Point)
            last.SeedLast = candidate.SeedLast;
          last.Vertices.Add(_provenance.ToModel(b));
          continue;
        }
        // A new run starts with both ends of its first edge.
        candidate.Vertices.Add(_provenance.ToModel(a));
        candidate.Vertices.Add(_provenance.ToModel(b));
        runs.Add(candidate);
      }

      // The loop is cyclic: the first and last runs may be the same.
      if (runs.Count > 1 && Same(runs[runs.Count - 1], runs[0]))
      {
        Run first = runs[0];
        Run last = runs[runs.Count - 1];
        // The last run's final vertex is loop[0], which is also the first run's first vertex, so
        // it is dropped before the vertex lists are spliced. For example, runs [S, A, S'] with S'
        // continuing into S become [S'+S, A].
        last.Vertices.RemoveAt(last.Vertices.Count - 1);
        first.Vertices.InsertRange(0, last.Vertices);
        if (first.Kind == RunKind.Span)
        {
          first.FirstId = last.FirstId;
          first.FirstChord = last.FirstChord;
        }
        if (first.Kind == RunKind.Point)
          first.SeedFirst = last.SeedFirst;
        runs.RemoveAt(runs.Count - 1);
      }

      return runs;
    }

    private Run ToRun(Primitive prim, long rawStart)
    {
      // A non-circle primitive is a chord of an input curve. Its Value is expected to be near
      // zero, and a larger value only logs a warning.
      if (!prim.IsCircle)
      {
        if (Math.Abs(prim.Value) > _tolerance)
          Logger.Add(Level.Warning,
            string.Format("Rolling ball: surviving edge {0} has a non-zero net offset.", prim));
        // The curve index is read from the A field of the chord's first vertex record.
        int curve = (int)_provenance.Vertices[prim.A].A;
        return new Run
        {
          Kind = RunKind.Span,
          Curve = curve,
          FirstId = prim.A, LastId = prim.B,
          FirstChord = (prim.A, prim.B), LastChord = (prim.A, prim.B),
        };
      }

      // A circle marked as a point becomes a point run. Both seeds start at the raw edge's source,
      // and Classify later extends SeedLast.
      if (prim.IsPoint)
      {
        // The ball collapsed to a single point.
        long seed = _provenance.Vertices[rawStart].A;
        return new Run { Kind = RunKind.Point, Centre = prim.A, SeedFirst = seed, SeedLast = seed };
      }

      return new Run { Kind = RunKind.Arc, Centre = prim.A, Radius = prim.Value };
    }

    /// <summary>
    /// Decides whether two adjacent runs belong together. Spans need the same curve and contiguous
    /// samples. Arcs and points only need the same centre, and radii are not compared.
    /// </summary>
    private bool Same(Run a, Run b)
    {
      if (a.Kind != b.Kind) return false;
      switch (a.Kind)
      {
        case RunKind.Span:
          return a.Curve == b.Curve
            && (a.LastId == b.FirstId || _provenance.Vertices.IsNextSample(a.LastId, b.FirstId));
        case RunKind.Point:
          return a.Centre == b.Centre;
        default:
          return a.Centre == b.Centre;
      }
    }

    private List<Run> Absorb(List<Run> runs)
    {
      // Arcs shorter than ten tolerances are dropped.
      runs = runs.Where(run => run.Kind != RunKind.Arc || Extent(run) >= 10.0 * _tolerance).ToList();

      var kept = new List<Run>(runs.Count);
      for (int i = 0; i < runs.Count; i++)
      {
        Run run = runs[i];
        // Neighbours here are taken from the arc-filtered list, before any other run is removed in
        // this pass.
        if (run.Kind == RunKind.Point && !_provenance.Vertices[run.Centre].Kink)
        {
          // A point run off a kink is kept only next to an arc.
          Run before = runs[(i + runs.Count - 1) % runs.Count];
          Run after = runs[(i + 1) % runs.Count];
          if (before.Kind != RunKind.Arc && after.Kind != RunKind.Arc)
            continue;
        }
        if (run.Kind == RunKind.Arc && IsSmoothingFan(run))
          continue;
        kept.Add(run);
      }

      // A point run whose neighbours do not pass through it is replaced by caps of the
      // ball rolling over the ends of its source fan.
      for (int i = kept.Count - 1; i >= 0 && kept.Count > 2; i--)
      {
        Run run = kept[i];
        if (run.Kind != RunKind.Point) continue;

        Point2d centre = _provenance.Locate(run.Centre);
        Run before = kept[(i + kept.Count - 1) % kept.Count];
        Run after = kept[(i + 1) % kept.Count];
        // PassesThrough is true for every non-arc, so only an arc neighbour whose circle misses
        // the point's location sets these flags.
        bool beforeReaches = !PassesThrough(before, centre);
        bool afterReaches = !PassesThrough(after, centre);
        if (!beforeReaches && !afterReaches) continue;

        (long a, long b) = RemnantEnds(run);
        var caps = new List<Run>(2);
        if (beforeReaches)
          AddCap(caps, a, centre);
        if (afterReaches)
          AddCap(caps, b, centre);

        kept.RemoveAt(i);
        kept.InsertRange(i, caps);
      }

      // Each pass merges at most one pair and restarts, until a pass merges nothing. Unlike Same,
      // a span merge only needs the same curve, not contiguous samples. Point runs are never
      // merged here.
      bool merged = true;
      while (merged && kept.Count > 1)
      {
        merged = false;
        for (int i = 0; i < kept.Count; i++)
        {
          Run run = kept[i];
          Run next = kept[(i + 1) % kept.Count];
          if (ReferenceEquals(run, next) || run.Kind != next.Kind) continue;

          bool joined =
            (run.Kind == RunKind.Span && run.Curve == next.Curve) ||
            (run.Kind == RunKind.Arc && run.Centre == next.Centre);
          if (!joined) continue;

          run.LastId = next.LastId;
          run.LastChord = next.LastChord;
          run.Vertices.AddRange(next.Vertices);
          kept.Remove(next);
          merged = true;
          break;
        }
      }

      // Two points on the same curve get the span between them.
      for (int i = 0; i < kept.Count && kept.Count > 1; i++)
      {
        Run run = kept[i];
        Run next = kept[(i + 1) % kept.Count];
        if (run.Kind != RunKind.Point || next.Kind != RunKind.Point) continue;
        if (run.Centre == next.Centre) continue;

        // A negative CurveOf value means the vertex lies on no curve, and no span is made.
        int curveI = _provenance.Vertices.CurveOf(run.Centre);
        if (curveI < 0 || curveI != _provenance.Vertices.CurveOf(next.Centre)) continue;

        var span = new Run
        {
          Kind = RunKind.Span,
          Curve = curveI,
          FirstId = run.Centre,
          LastId = next.Centre,
          FirstChord = (run.Centre, NextSample(run.Centre)),
          LastChord = (PrevSample(next.Centre), next.Centre),
          Vertices = new List<Point2d>
          {
            _provenance.Locate(run.Centre),
            _provenance.Locate(next.Centre)
          }
        };
        kept.Insert(i + 1, span);
        i++;
      }

      return kept;
    }

    /// <summary>
    /// Holds squared distances until the final square root. An empty or single-vertex run gives 0.
    /// </summary>
    private static double Extent(Run run)
    {
      double radius = 0.0;
      foreach (Point2d vertex in run.Vertices)
        radius = Math.Max(radius, Provenance.DistanceSquared(vertex, run.Vertices[0]));
      return Math.Sqrt(radius);
    }

    /// <summary>
    /// The input vertices just before and just after the source fan of a point run,
    /// found by walking the fan's chain in both directions until it ends.
    /// </summary>
    private (long Before, long After) RemnantEnds(Run point)
    {
      OffsetStep step = _provenance.Steps[_provenance.Steps.Count - 1];
      long root = point.Centre;
      // A vertex is on this fan when its fan root equals the point run's centre.
      bool OnFan(long v) => _provenance.FanRoot(v) == root;

      // The seed must be an input vertex on this fan; otherwise (0, 0) tells AddCap to add
      // nothing.
      if (!step.IsInputVertex(point.SeedFirst) || !OnFan(point.SeedFirst))
        return (0L, 0L);

      long first = point.SeedFirst;
      // Walks back to the fan's first vertex. The guard caps the walk at 4096 steps in case the
      // whole input chain lies on the fan.
      for (int guard = 0; OnFan(step.InputPrev(first)) && guard++ < 4096; first = step.InputPrev(first)) { }

      var chain = new List<long> { first };
      long last = first;
      for (int guard = 0; OnFan(step.InputNext(last)) && guard++ < 4096; )
      {
        last = step.InputNext(last);
        chain.Add(last);
      }

      // The neighbours are the first input vertices off the fan on either side.
      long neighbour1 = step.InputPrev(first);
      long neighbour2 = step.InputNext(last);

      int i = chain.IndexOf(point.SeedFirst);
      int j = chain.IndexOf(point.SeedLast);
      if (i < 0 || j < 0 || i == j)
        return (neighbour1, neighbour2);

      // When SeedFirst comes after SeedLast in the chain, the run crossed the fan in reverse. The
      // ends are swapped so that the first one faces the run's before neighbour.
      return i < j ? (neighbour1, neighbour2) : (neighbour2, neighbour1);
    }

    /// <summary>
    /// Adds the ball's circle around the given end as a cap, provided it passes through
    /// the point the dropped run sat at.
    /// </summary>
    private void AddCap(List<Run> caps, long end, Point2d at)
    {
      // A zero end stands for no neighbour, as returned by RemnantEnds.
      if (end == 0L)
        return;

      int last = _provenance.Steps.Count - 1;
      Primitive prim = _provenance.CircleAround(last, end);
      if (!prim.IsCircle || prim.IsPoint)
        return;
      // The cap is kept only if its circle passes within ten tolerances of the dropped point's
      // location.
      if (Math.Abs(Math.Sqrt(Provenance.DistanceSquared(_provenance.Locate(prim.A), at)) - prim.Value) > 10.0 * _tolerance)
        return;

      caps.Add(new Run
        {
          Kind = RunKind.Arc,
          Centre = prim.A,
          Radius = prim.Value,
          Vertices = new List<Point2d> { at, at }
        });
    }

    private bool PassesThrough(Run run, Point2d point)
    {
      if (run.Kind != RunKind.Arc) return true;
      // With radius 5 and tolerance 0.01, a point 5.08 from the centre passes, and one 5.2 away
      // does not.
      double radius = Math.Sqrt(Provenance.DistanceSquared(_provenance.Locate(run.Centre), point));
      return Math.Abs(radius - run.Radius) <= 10.0 * _tolerance;
    }

    /// <summary>
    /// An arc is a smoothing fan when it turns around a crossing whose two raw edges are lines. The
    /// lines must share a non-kink vertex, and their other ends must be that vertex's previous and
    /// next samples, in either order.
    /// </summary>
    private bool IsSmoothingFan(Run run)
    {
      VertexRecord centre = _provenance.Vertices[run.Centre];
      if (centre.Kind != VertexKind.Crossing)
        return false;

      Primitive first = _provenance.OfRawEdge(centre.Step, centre.A);
      Primitive second = _provenance.OfRawEdge(centre.Step, centre.B);

      // A plain fan turn meets two lines.
      if (first.IsCircle || second.IsCircle)
        return false;

      long direction = SharedVertex(first, second);
      if (direction == 0L || _provenance.Vertices[direction].Kink)
        return false;

      // The fan runs between two adjacent samples of the curve.
      VertexTable table = _provenance.Vertices;
      long other1 = Other(first, direction);
      long other2 = Other(second, direction);
      return (table.IsNextSample(other1, direction) && table.IsNextSample(direction, other2))
          || (table.IsNextSample(other2, direction) && table.IsNextSample(direction, other1));
    }

    /// <summary>
    /// Returns 0L when the two primitives share no endpoint, which IsSmoothingFan treats as no
    /// match.
    /// </summary>
    private static long SharedVertex(Primitive a, Primitive b)
    {
      if (a.A == b.A || a.A == b.B) return a.A;
      if (a.B == b.A || a.B == b.B) return a.B;
      return 0L;
    }

    private static long Other(Primitive line, long vertex) => line.A == vertex ? line.B : line.A;

    private void Junction(Run a, Run b)
    {
      // One run ends where the next begins, and the two must meet at the same point.
      Point2d sampled = a.Vertices[a.Vertices.Count - 1];

      Point2d at;
      switch (a.Kind, b.Kind)
      {
        case (RunKind.Span, RunKind.Arc):
          // Span into arc: the span ends where its curve is at the arc's radius from the centre,
          // and the point is read back from the curve.
          a.T1 = Tangency(a, b, true);
          at = _curves.PointAt(a.Curve, a.T1);
          break;

        case (RunKind.Arc, RunKind.Span):
          b.T0 = Tangency(b, a, false);
          at = _curves.PointAt(b.Curve, b.T0);
          break;

        case (RunKind.Arc, RunKind.Arc):
          at = _provenance.Intersect(
            Primitive.Circle(a.Centre, a.Radius, 1.0),
            Primitive.Circle(b.Centre, b.Radius, 1.0),
            sampled);
          break;

        case (RunKind.Point, _):
        case (_, RunKind.Point):
          Run point = a.Kind == RunKind.Point ? a : b;
          // Any pairing with a point, including point/point, meets at the point's location. An
          // adjacent span takes that vertex's stored T as its parameter.
          at = _provenance.Locate(point.Centre);
          if (a.Kind == RunKind.Span)
            a.T1 = _provenance.Vertices[point.Centre].T;
          if (b.Kind == RunKind.Span)
            b.T0 = _provenance.Vertices[point.Centre].T;
          break;

        default:
          Logger.Add(Level.Warning,
            string.Format("Rolling ball: unexpected {0}/{1} junction, using the sampled vertex.", a.Kind, b.Kind));
          // Reached for span/span. a's parameter is found nearest the sampled vertex, then b's is
          // found nearest the point on a's curve, and both ends take the point on b's curve.
          if (a.Kind == RunKind.Span)
          {
            a.T1 = ParameterNear(a, sampled, true);
            sampled = _curves.PointAt(a.Curve, a.T1);
          }
          if (b.Kind == RunKind.Span)
          {
            b.T0 = ParameterNear(b, sampled, false);
            sampled = _curves.PointAt(b.Curve, b.T0);
          }
          at = sampled;
          break;
      }

      // Both runs share the same meeting point object, so Emit sees matching ends.
      a.End = at;
      b.Start = at;
    }

    /// <summary>
    /// The span parameter closest to the arc's centre, searched over the candidate chords.
    /// The first whose distance to the centre matches the radius within ten tolerances
    /// wins; otherwise the best one found.
    /// </summary>
    private double Tangency(Run span, Run arc, bool atEnd)
    {
      Point2d centre = _provenance.Locate(arc.Centre);
      double DistanceSquared(double t) =>
        Provenance.DistanceSquared(_curves.PointAt(span.Curve, t), centre);

      // ContactCandidates always yields the run's own chord first, so at least one candidate is
      // tried.
      double fallback = double.NaN;
      double fallbackError = double.MaxValue;
      foreach ((long first, long second) in ContactCandidates(span, arc, atEnd))
      {
        // Each chord bounds a search for the nearest approach to the centre. The first candidate
        // within ten tolerances of the radius is accepted.
        double t = Minimise(span.Curve, (first, second), DistanceSquared);
        double error = Math.Abs(Math.Sqrt(DistanceSquared(t)) - arc.Radius);
        if (error <= 10.0 * _tolerance)
          return t;
        if (error < fallbackError)
        {
          fallbackError = error;
          fallback = t;
        }
      }
      return fallback;
    }

    /// <summary>
    /// The chord the run's end sits on first, then up to six chords further along the
    /// curve, then the line edges of the arc's crossing vertex that lie on this curve.
    /// </summary>
    private IEnumerable<(long, long)> ContactCandidates(Run span, Run arc, bool atEnd)
    {
      (long first, long second) own = atEnd ? span.LastChord : span.FirstChord;
      yield return own;

      (long first, long second) chord = own;
      // Walks up to six chords away from the run, toward the arc. It stops early when the step
      // lands on the same sample, as on a curve with a single sample.
      for (int k = 0; k < 6; k++)
      {
        chord = atEnd
          ? (chord.second, NextSample(chord.second))
          : (PrevSample(chord.first), chord.first);
        if (chord.first == chord.second) break;
        yield return chord;
      }

      VertexRecord crossing = _provenance.Vertices[arc.Centre];
      if (crossing.Kind != VertexKind.Crossing) yield break;
      // Line edges of the crossing are tried last, and only those whose first vertex lies on the
      // span's curve.
      foreach (long raw in new[] { crossing.A, crossing.B })
      {
        Primitive edge = _provenance.OfRawEdge(crossing.Step, raw);
        if (edge.IsCircle) continue;
        if (_provenance.Vertices[edge.A].A != span.Curve) continue;
        yield return (edge.A, edge.B);
      }
    }

    /// <summary>
    /// Sample ids of a curve form a closed cycle over its range. For a range (10, 19),
    /// NextSample(19) is 10 and PrevSample(10) is 19.
    /// </summary>
    private long NextSample(long id)
    {
      (long first, long last) range = _provenance.Vertices.CurveRange((int)_provenance.Vertices[id].A);
      return id != range.last ? id + 1L : range.first;
    }

    private long PrevSample(long id)
    {
      (long first, long last) range = _provenance.Vertices.CurveRange((int)_provenance.Vertices[id].A);
      return id != range.first ? id - 1L : range.last;
    }

    /// <summary>
    /// The span parameter closest to the given point, searched over the chord at the
    /// span's end.
    /// </summary>
    private double ParameterNear(Run span, Point2d point, bool atEnd) =>
      Minimise(span.Curve, atEnd ? span.LastChord : span.FirstChord,
               t => Provenance.DistanceSquared(_curves.PointAt(span.Curve, t), point));

    /// <summary>
    /// Golden-section search for the minimum of f over the arc of the curve between the
    /// two chord endpoints, wrapping across the domain's seam when the span crosses it.
    /// </summary>
    private double Minimise(int curve, (long First, long Second) chord, Func<double, double> f)
    {
      double length = _curves.DomainLength(curve);
      double end = _curves.DomainStart(curve) + length;
      double Wrap(double t) => t > end ? t - length : t;
      double F(double t) => f(Wrap(t));

      double a = _provenance.Vertices[chord.First].T;
      double b = _provenance.Vertices[chord.Second].T;
      // A chord across the seam has b < a, so b is moved by one domain length. For a domain [0,
      // 1], a = 0.95 and b = 0.05 becomes 1.05, and Wrap evaluates t = 1.02 at 0.02.
      if (b < a) b += length;

      const double golden = 0.6180339887498949;
      double c = b - golden * (b - a);
      double d = a + golden * (b - a);
      double fc = F(c);
      double fd = F(d);
      // Each iteration keeps 0.618 of the interval, so 48 iterations leave about 1e-10 of its
      // first width.
      for (int iteration = 0; iteration < 48; iteration++)
      {
        if (fc < fd)
        {
          b = d;
          d = c;
          fd = fc;
          c = b - golden * (b - a);
          fc = F(c);
        }
        else
        {
          a = c;
          c = d;
          fc = fd;
          d = a + golden * (b - a);
          fd = F(d);
        }
      }
      return Wrap(0.5 * (a + b));
    }

    private PlanSegment? Emit(Run run)
    {
      switch (run.Kind)
      {
        case RunKind.Span:
          // A span shorter than the tolerance is not emitted.
          if (Math.Sqrt(Provenance.DistanceSquared(run.Start, run.End)) < _tolerance)
            return null;

          // A span that runs the curve backwards without wrapping is not emitted.
          bool wraps = _provenance.Vertices[run.FirstChord.First].T >
                       _provenance.Vertices[run.LastChord.Second].T;
          if (!wraps && run.T1 < run.T0)
          {
            // Only a reversal longer than a millionth of the domain is logged, but every reversed
            // non-wrapping span is dropped.
            if (run.T0 - run.T1 > 1e-6 * _curves.DomainLength(run.Curve))
              Logger.Add(Level.Warning,
                string.Format("Rolling ball: span [{0}, {1}] on curve {2} runs backwards.",
                              run.T0, run.T1, run.Curve));
            return null;
          }
          return PlanSegment.Span(run.Curve, run.T0, run.T1, wraps, run.Start, run.End);

        case RunKind.Arc:
          Point2d centre = _provenance.Locate(run.Centre);
          // An arc whose ends are closer than ten tolerances is not written.
          if (Math.Sqrt(Provenance.DistanceSquared(run.Start, run.End)) < 10.0 * _tolerance)
            return null;
          Point2d mid = Interior(run, centre);
          // Validate only logs a warning and never changes the arc.
          Validate(run, centre);
          (int from, int to) = Touches(run);
          return PlanSegment.Arc(centre, run.Radius, run.Start, mid, run.End, from, to);

        default:
          return null;
      }
    }

    /// <summary>
    /// A point on the arc between its ends, on the side its vertices lie.
    /// </summary>
    private static Point2d Interior(Run run, Point2d centre)
    {
      // The sum of the two end directions bisects the angle between them. When the ends are
      // opposite the sum vanishes, and the perpendicular of the start direction is used instead.
      Vector2d u = run.Start - centre;
      Vector2d v = run.End - centre;
      var mid = new Vector2d(u.X + v.X, u.Y + v.Y);
      double length = Math.Sqrt(mid.X * mid.X + mid.Y * mid.Y);
      if (length < 1e-12)
      {
        mid = new Vector2d(-u.Y, u.X);
        length = Math.Sqrt(mid.X * mid.X + mid.Y * mid.Y);
      }
      mid /= length;

      // The bisector is flipped toward the run's middle vertex so the arc goes the way the loop
      // went. With centre (0, 0), start (1, 0), end (0, 1) and a middle vertex at (-0.7, -0.7),
      // the flip picks the long way round.
      Vector2d sampled = run.Vertices[run.Vertices.Count / 2] - centre;
      if (sampled.X * mid.X + sampled.Y * mid.Y < 0.0)
        mid = -mid;
      return centre + mid * run.Radius;
    }

    /// <summary>
    /// A single point run gives no segment.
    /// </summary>
    private PlanSegment[] Whole(Run run)
    {
      switch (run.Kind)
      {
        case RunKind.Span:
          return new[] { PlanSegment.WholeCurve(run.Curve) };

        case RunKind.Arc:
          (int first, int second) touched = Touches(run);
          return new[]
          {
            PlanSegment.WholeCircle(_provenance.Locate(run.Centre), run.Radius, touched.first, touched.second)
          };

        default:
          return Array.Empty<PlanSegment>();
      }
    }

    /// <summary>
    /// The curves a crossing vertex joins, or the same curve twice for any other vertex.
    /// </summary>
    private (int First, int Second) Touches(Run run)
    {
      VertexRecord source = _provenance.Vertices[run.Centre];
      if (source.Kind != VertexKind.Crossing)
      {
        // Non-crossing vertices report their own curve twice.
        int curve = _provenance.Vertices.CurveOf(run.Centre);
        return (curve, curve);
      }
      return (_provenance.Vertices.CurveOf(source.A), _provenance.Vertices.CurveOf(source.B));
    }

    private void Validate(Run run, Point2d centre)
    {
      // Four tolerances plus 2% of the radius.
      double fit = 4.0 * _tolerance + 0.02 * _radius;
      foreach (Point2d vertex in run.Vertices)
      {
        double deviation = Math.Abs(Math.Sqrt(Provenance.DistanceSquared(vertex, centre)) - run.Radius);
        if (deviation > fit)
        {
          // Only the first stray vertex is reported, and then the check stops.
          Logger.Add(Level.Warning,
            string.Format("Rolling ball: fillet vertex strays {0} from its circle.", deviation));
          return;
        }
      }
    }

    private enum RunKind { Span, Arc, Point }

    /// <summary>
    /// A run is one stretch of the loop with a single source. Which fields matter depends on Kind.
    /// Vertices holds the model-space points in loop order, and Junction sets Start, End, T0 and
    /// T1.
    /// </summary>
    private sealed class Run
    {
      public RunKind Kind;

      // Span.
      public int Curve;
      public long FirstId, LastId;
      public (long First, long Second) FirstChord, LastChord;

      // Arc.
      public long Centre;
      public double Radius;

      // Point.
      public long SeedFirst, SeedLast;

      /// <summary>The run's two ends and the vertices it passes through.</summary>
      public Point2d Start, End;
      public List<Point2d> Vertices = new List<Point2d>();
      public double T0, T1;
    }
  }
}
