using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Intersections
{
  /// <summary>
  /// Segment-by-segment polyline intersection.
  /// </summary>
  public static class PolylineIntersector
  {
    /// <summary>The noise constant, in ulps of the larger polyline's magnitude.</summary>
    public const int NoiseUlps = 1 << 10; // = 1024
    /// <summary>
    /// Machine epsilon of a double, the gap between 1 and the next larger double.
    /// </summary>
    const double DoubleEpsilon = 2.2204460492503131E-16;

    /// <summary>
    /// Intersect two polylines. The result is sorted by ascending first parameter.
    /// </summary>
    public static PolylineIntersection[] Intersect(Polyline a, Polyline b, double tolerance)
    {
      return Intersect(a, b, tolerance, null);
    }

    /// <summary>
    /// Intersect two polylines, either through box hierarchies or through a flat loop
    /// over all segment pairs. Without an explicit choice the hierarchy is used unless
    /// either polyline has too few segments for it to pay off.
    /// </summary>
    internal static PolylineIntersection[] Intersect(Polyline a, Polyline b, double tolerance, bool? hierarchy)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));
      if (a.Count < 2 || b.Count < 2) return Array.Empty<PolylineIntersection>();

      // The noise scales with the largest absolute coordinate of either input, so far-from-origin
      // geometry gets a proportionally larger floor. For a magnitude of 1000 it is 1024 * 2.22e-16
      // * 1000, about 2.3e-10.
      double noise = Noise(Math.Max(Magnitude(a), Magnitude(b)));
      // A tolerance smaller than the noise would ask for more precision than the coordinates hold,
      // so the reach never drops below the noise.
      double reach = Math.Max(tolerance, noise);
      var context = new Context(a, b, noise, reach);
      int sa = a.Count - 1, sb = b.Count - 1;

      // Without a choice, the flat loop is used whenever either side has a single segment or both
      // have exactly two segments. Otherwise the trees are built.
      if (hierarchy ?? (sa > 1 && sb > 1 && (sa > 2 || sb > 2)))
      {
        // Each box is inflated by half the reach, so two boxes touch whenever their segments may
        // come within the reach of each other.
        var ta = new Hierarchy(a, 0.5 * reach);
        var tb = new Hierarchy(b, 0.5 * reach);
        Hierarchy.Walk(ta, tb, context.Test);
      }
      else
      {
        for (int ia = 0; ia < a.Count - 1; ia++)
          for (int ib = 0; ib < b.Count - 1; ib++)
            context.Test(ia, ib);
      }
      return context.Finish();
    }

    /// <summary>
    /// Whether two overlaps are one overlap split at the seam of a closed polyline A:
    /// the first starts at the start of A, the last ends at its end, and they join
    /// in B as well.
    /// </summary>
    public static bool ContinuesAcrossSeam(PolylineIntersection first, PolylineIntersection last,
                                           Polyline a, Polyline b)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));
      if (!first.IsOverlap || !last.IsOverlap) return false;
      if (first.IsReversed != last.IsReversed) return false;

      // A must be closed, the first overlap must start at its start and the last
      // must end at its end
      int sa = a.Count - 1;
      // A counts as closed when its first and last vertices coincide within the noise of their own
      // coordinates.
      if (Distance(a[0], a[sa]) > Noise(Math.Max(MaxAbs(a[0]), MaxAbs(a[sa])))) return false;
      // Exact comparisons are used here. They rely on the snapping in the overlap test, which sets
      // ends that fall near a vertex to exact whole parameters.
      if (first.A.T0 != 0.0 || last.A.T1 != sa) return false;

      // in B the two either meet directly or meet across B's own seam
      if (last.B.T1 == first.B.T0) return true;
      int sb = b.Count - 1;
      if (Distance(b[0], b[sb]) > Noise(Math.Max(MaxAbs(b[0]), MaxAbs(b[sb])))) return false;
      // For a forward overlap, the last reaches the end of B and the first resumes at B's start.
      // For a reversed overlap, the roles of B's ends are swapped.
      if (!last.IsReversed) return last.B.T1 == sb && first.B.T0 == 0.0;
      return last.B.T1 == 0.0 && first.B.T0 == sb;
    }

    /// <summary>
    /// Whether the later overlap continues where the earlier left off in A, and does
    /// so across the seam of a closed polyline B.
    /// </summary>
    public static bool ContinuesAcrossSecondSeam(PolylineIntersection earlier, PolylineIntersection later, Polyline b)
    {
      if (b is null) throw new ArgumentNullException(nameof(b));
      if (!earlier.IsOverlap || !later.IsOverlap) return false;
      if (earlier.IsReversed != later.IsReversed) return false;
      // This needs exact equality in A, so it only matches overlaps whose shared end was snapped
      // to the same vertex.
      if (earlier.A.T1 != later.A.T0) return false;
      int sb = b.Count - 1;
      if (Distance(b[0], b[sb]) > Noise(Math.Max(MaxAbs(b[0]), MaxAbs(b[sb])))) return false;
      if (!earlier.IsReversed) return earlier.B.T1 == sb && later.B.T0 == 0.0;
      return earlier.B.T1 == 0.0 && later.B.T0 == sb;
    }

    /// <summary>
    /// Whether two point contacts are one contact split by a closed input's seam:
    /// neither is an overlap, their parameters sit at opposite ends of a closed
    /// polyline's domain, and their starts coincide.
    /// </summary>
    public static bool IsSeamDuplicate(PolylineIntersection x, PolylineIntersection y, Polyline a, Polyline b)
    {
      bool OnSeam(Polyline polyline, double tx, double ty)
      {
        int n = polyline.Count - 1;
        if (Distance(polyline[0], polyline[n]) > Noise(Math.Max(MaxAbs(polyline[0]), MaxAbs(polyline[n]))))
          return false;
        // One parameter must be at 0 and the other at the last vertex index n, in either order.
        return (tx == 0.0 && ty == n) || (tx == n && ty == 0.0);
      }
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));
      if (x.IsOverlap || y.IsOverlap) return false;
      // It is enough for either input's seam to account for the split.
      if (!OnSeam(a, x.A.T0, y.A.T0) && !OnSeam(b, x.B.T0, y.B.T0)) return false;
      // The two contacts must also coincide in space within the noise of their starts.
      return Distance(x.Start, y.Start) <= Noise(Math.Max(MaxAbs(x.Start), MaxAbs(y.Start)));
    }

    // -----------------------------------------------------------------
    // A contact: one segment pair whose nearest points are within reach
    // -----------------------------------------------------------------

    struct Contact
    {
      internal int Ia, Ib;          // segment indices
      /// <summary>
      /// S and T lie in [0, 1]. For example, a contact with Ia = 3 and S = 0.25 has ParameterA
      /// 3.25.
      /// </summary>
      internal double S, T;         // parameters within the unit segments
      internal Point3d Pa, Pb;      // nearest points
      /// <summary>
      /// This is the local noise of the segment pair that produced the contact. It is used later to
      /// tell a crossing from a near miss.
      /// </summary>
      internal double Noise;
      internal bool Dropped;

      internal double ParameterA => Ia + S;
      internal double ParameterB => Ib + T;
      internal double Gap => Distance(Pa, Pb);
    }

    // -----------------------------------------------------------------
    // The per-pair test
    // -----------------------------------------------------------------

    sealed class Context
    {
      readonly Polyline _a, _b;
      readonly double _noise;
      readonly double _reach;
      /// <summary>
      /// This is the noise of the segment pair currently being tested. It is reset by every call to
      /// Test before the overlap and contact tests read it.
      /// </summary>
      double _local;

      readonly List<Contact> _contacts = new List<Contact>();
      readonly List<PolylineIntersection> _overlaps = new List<PolylineIntersection>();

      internal Context(Polyline a, Polyline b, double noise, double reach)
      {
        _a = a; _b = b; _noise = noise; _reach = reach;
      }

      /// <summary>
      /// One segment pair: degenerate segments are skipped, an overlap is recorded
      /// if there is one, otherwise the nearest points are tested as a contact.
      /// </summary>
      internal void Test(int ia, int ib)
      {
        Point3d p0 = _a[ia], p1 = _a[ia + 1], q0 = _b[ib], q1 = _b[ib + 1];
        Vector3d d1 = p1 - p0, d2 = q1 - q0;
        double lenA = Math.Sqrt(Dot(d1, d1)), lenB = Math.Sqrt(Dot(d2, d2));
        // A segment no longer than the noise of its own coordinates is treated as a repeated
        // vertex. It has no direction, so dividing by its length would be meaningless.
        if (lenA <= Noise(Math.Max(MaxAbs(p0), MaxAbs(p1))) ||
            lenB <= Noise(Math.Max(MaxAbs(q0), MaxAbs(q1))))
          return; // degenerate segments
        // The local noise comes from only the four endpoints, so it is tighter than the global
        // noise when these segments lie near the origin.
        _local = Noise(Math.Max(Math.Max(MaxAbs(p0), MaxAbs(p1)), Math.Max(MaxAbs(q0), MaxAbs(q1))));

        // An overlap is checked first. A collinear pair records only its range, never a point
        // contact.
        if (TestOverlap(ia, ib, p0, p1, q0, q1, d1, d2, lenA, lenB)) return;
        TestContact(ia, ib, p0, p1, q0, q1, d1, d2, lenA, lenB);
      }

      // -----------------------------------------------------------------
      // _local tests of collinearity and parallelism
      // -----------------------------------------------------------------

      /// <summary>
      /// Whether the two segments overlap in a range rather than touching at a point.
      /// </summary>
      bool TestOverlap(int ia, int ib, Point3d p0, Point3d p1, Point3d q0, Point3d q1,
                       Vector3d d1, Vector3d d2, double lenA, double lenB)
      {
        // Every end must lie within _local of the other segment's line: the length
        // of the cross product of a displacement with the direction over that
        // direction's length is the distance to the line.
        if (CrossLength(q0 - p0, d1) / lenA > _local) return false;
        if (CrossLength(q1 - p0, d1) / lenA > _local) return false;
        if (CrossLength(p0 - q0, d2) / lenB > _local) return false;
        if (CrossLength(p1 - q0, d2) / lenB > _local) return false;

        // The overlap range, clipped to the segments.
        double denom = Dot(d1, d1);
        double t0 = Dot(q0 - p0, d1) / denom;
        double t1 = Dot(q1 - p0, d1) / denom;
        if (t0 > t1) { double tmp = t0; t0 = t1; t1 = tmp; }
        t0 = Clip(t0); t1 = Clip(t1);
        // A range no longer than the local noise is left to the contact test, which reports it as
        // a point.
        if ((t1 - t0) * lenA <= _local) return false; // a point touch, not a range

        // Snap near both ends of A to the exact ends.
        t0 = Snap(t0, lenA); t1 = Snap(t1, lenA);
        Point3d s0 = At(p0, p1, t0), s1 = At(p0, p1, t1);

        // Where those ends sit on B, by projection, then clipped and snapped the same way.
        double dq = Dot(d2, d2);
        // B's parameters come from projecting A's snapped end points. The two ends of the overlap
        // therefore correspond across the inputs, and u0 may be greater than u1 when the
        // directions oppose.
        double u0 = Snap(Clip(Dot(s0 - q0, d2) / dq), lenB);
        double u1 = Snap(Clip(Dot(s1 - q0, d2) / dq), lenB);
        Point3d e0 = At(q0, q1, u0), e1 = At(q0, q1, u1);

        _overlaps.Add(new PolylineIntersection(
          new Interval(ia + t0, ia + t1), new Interval(ib + u0, ib + u1),
          0.5 * (s0 + e0), 0.5 * (s1 + e1)));
        return true;
      }

      /// <summary>
      /// The nearest points of the two segments, or nothing when they stand apart.
      /// </summary>
      void TestContact(int ia, int ib, Point3d p0, Point3d p1, Point3d q0, Point3d q1,
                       Vector3d d1, Vector3d d2, double lenA, double lenB)
      {
        ClosestParameters(p0, p1, q0, q1, d1, d2, out var t, out var u);

        // Snap the parameters near the ends of the segments.
        double t2 = Snap(t, lenA), u2 = Snap(u, lenB);

        // If one parameter is on an end, re-project the other onto the opposite segment
        // from that end.
        bool tEnd = t2 == 0.0 || t2 == 1.0, uEnd = u2 == 0.0 || u2 == 1.0;
        // When one side snapped onto a vertex, the other parameter is recomputed from that exact
        // vertex. Otherwise the other point would keep its unsnapped nearest-point value and the
        // gap would be wrong.
        if (tEnd && !uEnd)
          u2 = Snap(Clip(Project(At(p0, p1, t2), q0, d2)), lenB);
        else if (uEnd && !tEnd)
          t2 = Snap(Clip(Project(At(q0, q1, u2), p0, d1)), lenA);

        Point3d pa = At(p0, p1, t2), pb = At(q0, q1, u2);
        // The contact is tested against the reach, the caller's tolerance, rather than the local
        // noise. Near misses within the tolerance therefore count as contacts.
        if (Distance(pa, pb) > _reach) return; // beyond the reach

        _contacts.Add(new Contact { Ia = ia, Ib = ib, S = t2, T = u2, Pa = pa, Pb = pb, Noise = _local });
      }

      /// <summary>
      /// The two clipped parameters of the nearest points of two segments. Pairs that
      /// are near parallel are resolved by projecting each end onto the other segment
      /// and taking the nearest of those four candidates.
      /// </summary>
      static void ClosestParameters(Point3d p0, Point3d p1, Point3d q0, Point3d q1,
                                    Vector3d d1, Vector3d d2, out double s, out double t)
      {
        Vector3d r = p0 - q0;
        double a = Dot(d1, d1), e = Dot(d2, d2);
        double f = Dot(d2, r), c = Dot(d1, r), b = Dot(d1, d2);
        double den = a * e - b * b;
        // The relative threshold makes the parallel test independent of segment length. den equals
        // |d1|^2 |d2|^2 sin^2 of the angle between them, so this passes when the sine exceeds
        // about 1e-7.
        if (den > 1e-14 * a * e) // well clear of parallel
        {
          s = Clip((b * f - c * e) / den);
          t = (b * s + f) / e;
          // If t falls outside [0, 1], it is clamped and s is recomputed for that end of B. Only
          // one re-clamp is needed for segment pairs.
          if (t < 0.0) { t = 0.0; s = Clip(-c / a); return; }
          if (t > 1.0) { t = 1.0; s = Clip((b - c) / a); return; }
          return;
        }

        // For near-parallel pairs the closed form is unstable, so each endpoint is projected onto
        // the other segment instead.
        var candidates = new[]
        {
          (0.0, Clip(Project(p0, q0, d2))),
          (1.0, Clip(Project(p1, q0, d2))),
          (Clip(Project(q0, p0, d1)), 0.0),
          (Clip(Project(q1, p0, d1)), 1.0),
        };
        double best = double.MaxValue;
        s = t = 0.0;
        foreach (var (ca, cb) in candidates)
        {
          double d = Distance(At(p0, p1, ca), At(q0, q1, cb));
          // A strict less-than keeps the earliest candidate on ties, giving a deterministic
          // choice.
          if (d < best) { best = d; s = ca; t = cb; }
        }
      }

      // -----------------------------------------------------------------
      // Puddles and dupes
      // -----------------------------------------------------------------
      /// <summary>
      /// Thins out clusters of contacts, merges overlaps that continue one another,
      /// drops duplicate contacts and contacts inside overlaps, and sorts the result.
      /// </summary>
      internal PolylineIntersection[] Finish()
      {
        // Clusters are thinned first, so only survivors are considered for deduplication and for
        // the inside-overlap check.
        MergePuddles();

        var match = MergeOverlaps();

        var result = new List<PolylineIntersection>(match);
        var recorded = new HashSet<(double, double)>();
        foreach (Contact c in _contacts)
        {
          if (c.Dropped) continue;
          // Exact repeats of the same parameter pair are dropped. These arise when a vertex
          // contact is found from both adjacent segments.
          if (!recorded.Add((c.ParameterA, c.ParameterB))) continue;
          if (IsInsideOverlap(c, match)) continue;
          double a = c.ParameterA, b = c.ParameterB;
          Point3d p = 0.5 * (c.Pa + c.Pb);
          result.Add(new PolylineIntersection(new Interval(a, a), new Interval(b, b), p, p));
        }

        result.Sort((x, y) =>
        { int c = x.A.T0.CompareTo(y.A.T0); return c != 0 ? c : x.B.Min.CompareTo(y.B.Min); });
        return result.ToArray();
      }

      void MergePuddles()
      {
        // Segment pair -> contact index lookup.
        var index = new Dictionary<(int, int), int>();
        for (int i = 0; i < _contacts.Count; i++)
          index[(_contacts[i].Ia, _contacts[i].Ib)] = i;

        // Union-find over contacts of neighbouring segment pairs whose patches join.
        var parent = new int[_contacts.Count];
        for (int i = 0; i < parent.Length; i++) parent[i] = i;

        // This is find with path halving.
        int Parent(int i) { while (parent[i] != i) i = parent[i] = parent[parent[i]]; return i; }

        for (int i = 0; i < _contacts.Count; i++)
        {
          Contact c = _contacts[i];
          for (int da = -1; da <= 1; da++)
            for (int db = -1; db <= 1; db++)
            {
              if (da == 0 && db == 0) continue;
              int ja = da == 0 ? c.Ia : Next(_a, c.Ia, da);
              int jb = db == 0 ? c.Ib : Next(_b, c.Ib, db);
              // Next returns -1 past the end, so the seam of a closed polyline is never crossed
              // here.
              if (ja < 0 || jb < 0) continue; // off the end of the polyline
              if (!index.TryGetValue((ja, jb), out int j)) continue;
              // Neighbouring contacts join only if the shared vertex, or the vertex and the
              // opposite segment, are within the reach. Two separate touches on adjacent segments
              // therefore stay apart.
              if (!PatchesJoin(c.Ia, c.Ib, da, db)) continue;
              parent[Parent(i)] = Parent(j);
            }
        }

        var clusters = new Dictionary<int, List<int>>();
        for (int i = 0; i < _contacts.Count; i++)
        {
          int root = Parent(i);
          if (!clusters.TryGetValue(root, out var list))
            clusters[root] = list = new List<int>();
          list.Add(i);
        }

        foreach (List<int> cluster in clusters.Values)
        {
          if (cluster.Count <= 1) continue;

          // A cluster with crossings in it keeps only its crossings; otherwise
          // only the contact with the smallest gap is kept.
          bool crossing = cluster.Exists(i => IsCrossing(_contacts[i]));
          int keep = -1;
          if (!crossing)
            foreach (int i in cluster)
              if (keep < 0 || _contacts[i].Gap < _contacts[keep].Gap)
                keep = i;

          foreach (int i in cluster)
            if (crossing ? !IsCrossing(_contacts[i]) : i != keep)
            {
              Contact c = _contacts[i]; c.Dropped = true; _contacts[i] = c;
            }
        }
      }

      /// <summary>
      /// Whether the nearest points of the contact coincide within its noise.
      /// </summary>
      static bool IsCrossing(Contact contact)
      {
        return contact.Gap <= contact.Noise;
      }


      bool PatchesJoin(int ia, int ib, int da, int db)
      {
        // Moving forward shares the end vertex of the segment, and moving backward shares its
        // start vertex.
        int pa = da > 0 ? ia + 1 : ia;
        int pb = db > 0 ? ib + 1 : ib;
        if (da != 0 && db != 0)
          return Distance(_a[pa], _b[pb]) <= _reach;
        if (da != 0)
          return DistanceToSegment(_a[pa], _b[ib], _b[ib + 1]) <= _reach;
        return DistanceToSegment(_b[pb], _a[ia], _a[ia + 1]) <= _reach;
      }

      /// <summary>The next segment along a polyline that is not a repeated
      /// vertex, or -1 off its end.</summary>
      static int Next(Polyline polyline, int segment, int direction)
      {
        // This skips degenerate segments so that neighbours across a repeated vertex still count
        // as adjacent.
        for (int i = segment + direction; i >= 0 && i < polyline.Count - 1; i += direction)
        {
          Point3d p0 = polyline[i], p1 = polyline[i + 1];
          if (Distance(p0, p1) > Noise(Math.Max(MaxAbs(p0), MaxAbs(p1)))) return i;
        }
        return -1;
      }

      /// <summary>
      /// Overlaps with the same direction where one ends where the next begins, in
      /// both domains and within _noise in space, are one overlap.
      /// </summary>
      List<PolylineIntersection> MergeOverlaps()
      {
        // Sorting by A's start lets only consecutive overlaps merge, so a chain joins in a single
        // pass.
        _overlaps.Sort((x, y) => x.A.T0.CompareTo(y.A.T0));
        var merged = new List<PolylineIntersection>();
        foreach (PolylineIntersection next in _overlaps)
        {
          if (merged.Count > 0)
          {
            PolylineIntersection last = merged[merged.Count - 1];
            if (last.IsReversed == next.IsReversed &&
                Distance(last.End, next.Start) <= _noise &&
                Math.Abs(last.A.T1 - next.A.T0) <= 1e-9 &&
                Math.Abs(last.B.T1 - next.B.T0) <= 1e-9)
            {
              merged[merged.Count - 1] = new PolylineIntersection(
                new Interval(last.A.T0, next.A.T1), new Interval(last.B.T0, next.B.T1),
                last.Start, next.End);
              continue;
            }
          }
          merged.Add(next);
        }
        return merged;
      }

      static bool IsInsideOverlap(Contact contact, List<PolylineIntersection> overlaps)
      {
        foreach (PolylineIntersection o in overlaps)
          if (contact.ParameterA >= o.A.Min - 1e-9 && contact.ParameterA <= o.A.Max + 1e-9 &&
              contact.ParameterB >= o.B.Min - 1e-9 && contact.ParameterB <= o.B.Max + 1e-9)
            return true;
        return false;
      }

      double Snap(double t, double length)
      {
        // Parameters whose distance from an end is within the local noise snap to exactly 0 or 1.
        // Later code relies on exact comparisons against these values.
        if (t * length <= _local) return 0.0;
        if ((1.0 - t) * length <= _local) return 1.0;
        return t;
      }
    }

    // -----------------------------------------------------------------
    // The hierarchy: box trees over the segments, inflated to the reach
    // -----------------------------------------------------------------
    /// <summary>
    /// A binary tree of axis-aligned boxes over the segments of a polyline.
    /// </summary>
    sealed class Hierarchy
    {
      readonly double[] _x0, _y0, _z0, _x1, _y1, _z1;
      readonly int _segments;

      internal Hierarchy(Polyline polyline, double inflation)
      {
        _segments = polyline.Count - 1;
        // A binary tree with k leaves has 2k - 1 nodes. This needs at least one segment.
        int n = 2 * _segments - 1;
        _x0 = new double[n]; _y0 = new double[n]; _z0 = new double[n];
        _x1 = new double[n]; _y1 = new double[n]; _z1 = new double[n];
        Build(polyline, 0, 0, _segments, inflation);
      }

      /// <summary>
      /// The half-open segment range [<paramref name="lo"/>, <paramref name="hi"/>)
      /// under the node at <paramref name="index"/>. A leaf's box is its segment's
      /// bounding box inflated by <paramref name="inflation"/>, an inner node's box
      /// is the union of its two halves.
      /// </summary>
      void Build(Polyline polyline, int index, int lo, int hi, double inflation)
      {
        if (hi - lo == 1)
        {
          Point3d p0 = polyline[lo], p1 = polyline[lo + 1];
          _x0[index] = Math.Min(p0.X, p1.X) - inflation; _x1[index] = Math.Max(p0.X, p1.X) + inflation;
          _y0[index] = Math.Min(p0.Y, p1.Y) - inflation; _y1[index] = Math.Max(p0.Y, p1.Y) + inflation;
          _z0[index] = Math.Min(p0.Z, p1.Z) - inflation; _z1[index] = Math.Max(p0.Z, p1.Z) + inflation;
          return;
        }

        int rhs = lo + (hi - lo) / 2;
        // Nodes are stored in preorder. The left child follows directly, and the right child
        // follows the left subtree's 2m - 1 nodes, where m is rhs - lo. For example, with lo = 0,
        // rhs = 2 and index 0, the right child is at 4.
        int left = index + 1, right = index + 2 * (rhs - lo);
        Build(polyline, left, lo, rhs, inflation);
        Build(polyline, right, rhs, hi, inflation);
        _x0[index] = Math.Min(_x0[left], _x0[right]); _x1[index] = Math.Max(_x1[left], _x1[right]);
        _y0[index] = Math.Min(_y0[left], _y0[right]); _y1[index] = Math.Max(_y1[left], _y1[right]);
        _z0[index] = Math.Min(_z0[left], _z0[right]); _z1[index] = Math.Max(_z1[left], _z1[right]);
      }

      static bool Overlaps(Hierarchy a, int i, Hierarchy b, int j)
      {
        return a._x0[i] <= b._x1[j] && b._x0[j] <= a._x1[i] &&
               a._y0[i] <= b._y1[j] && b._y0[j] <= a._y1[i] &&
               a._z0[i] <= b._z1[j] && b._z0[j] <= a._z1[i];
      }

      /// <summary>
      /// Descends both trees together with an explicit stack, only where their boxes
      /// overlap, and calls <paramref name="pair"/> for every pair of segments whose
      /// boxes overlap.
      /// </summary>
      internal static void Walk(Hierarchy a, Hierarchy b, Action<int, int> pair)
      {
        // The initial size holds 72 frames of six ints. Push doubles the size when it runs out.
        var stack = new int[432];
        int top = 0;
        Push(ref stack, ref top, 0, 0, a._segments, 0, 0, b._segments);
        while (top > 0)
        {
          top -= 6; int ia = stack[top], loA = stack[top + 1], hiA = stack[top + 2];
          int ib = stack[top + 3], loB = stack[top + 4], hiB = stack[top + 5];
          if (!Overlaps(a, ia, b, ib)) continue;
          int lengthA = hiA - loA, lengthB = hiB - loB;
          if (lengthA == 1 && lengthB == 1) { pair(loA, loB); continue; }
          // split the longer side
          if (lengthB == 1 || (lengthA > 1 && lengthA >= lengthB))
          {
            int rhs = loA + lengthA / 2;
            Push(ref stack, ref top, ia + 2 * (rhs - loA), rhs, hiA, ib, loB, hiB);
            // The left half is pushed last so it is popped first, which visits pairs in ascending
            // order of A.
            Push(ref stack, ref top, ia + 1, loA, rhs, ib, loB, hiB);
          }
          else
          {
            int rhs = loB + lengthB / 2;
            Push(ref stack, ref top, ia, loA, hiA, ib + 2 * (rhs - loB), rhs, hiB);
            Push(ref stack, ref top, ia, loA, hiA, ib + 1, loB, rhs);
          }
        }
      }

      static void Push(ref int[] stack, ref int top, int ia, int loA, int hiA, int ib, int loB, int hiB)
      {
        if (top + 6 > stack.Length)
          Array.Resize(ref stack, 2 * stack.Length);
        stack[top++] = ia; stack[top++] = loA; stack[top++] = hiA;
        stack[top++] = ib; stack[top++] = loB; stack[top++] = hiB;
      }
    }

    static double Noise(double scale)
    {
      return NoiseUlps * DoubleEpsilon * scale;
    }

    static double MaxAbs(Point3d p)
    {
      return Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z)));
    }

    static double Magnitude(Polyline polyline)
    {
      double m = 0.0;
      for (int i = 0; i < polyline.Count; i++) m = Math.Max(m, MaxAbs(polyline[i]));
      return m;
    }

    static double Dot(Vector3d u, Vector3d v) { return u.X * v.X + u.Y * v.Y + u.Z * v.Z; }

    // The length of the cross product of two vectors.
    static double CrossLength(Vector3d u, Vector3d v)
    {
      double cx = u.Y * v.Z - u.Z * v.Y, cy = u.Z * v.X - u.X * v.Z, cz = u.X * v.Y - u.Y * v.X;
      return Math.Sqrt(cx * cx + cy * cy + cz * cz);
    }

    static double Distance(Point3d p, Point3d q) { Vector3d d = p - q; return Math.Sqrt(Dot(d, d)); }
    static double Clip(double t) { return t < 0.0 ? 0.0 : t > 1.0 ? 1.0 : t; }
    /// <summary>
    /// Exact 0 and 1 return the stored vertices, so snapped ends reproduce vertex coordinates
    /// exactly.
    /// </summary>
    static Point3d At(Point3d p0, Point3d p1, double t) { return t == 0.0 ? p0 : t == 1.0 ? p1 : p0 + t * (p1 - p0); }

    static double DistanceToSegment(Point3d point, Point3d p0, Point3d p1)
    {
      Vector3d d = p1 - p0;
      double len = Dot(d, d);
      // A zero-length segment yields the distance to p0.
      double t = len > 0.0 ? Clip(Dot(point - p0, d) / len) : 0.0;
      return Distance(point, At(p0, p1, t));
    }

    static double Project(Point3d point, Point3d origin, Vector3d direction)
    {
      return Dot(point - origin, direction) / Dot(direction, direction);
    }
  }
}
