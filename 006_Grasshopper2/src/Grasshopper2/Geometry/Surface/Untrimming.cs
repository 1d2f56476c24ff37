using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace Grasshopper2.Geometry.Surface
{
  /// <summary>
  /// Full and partial untrimming of Brep faces using native Rhino SDK APIs.
  /// </summary>
  public static class Untrimming
  {
    internal enum EdgeClass { Natural, Mated, Seam, Singular, InnerLoop, OuterTrim, }

    internal static EdgeClass ClassifyEdge(Brep brep, int edgeIndex)
    {
      // An edge with any mated trim counts as shared, whichever of its trims comes first in the
      // trim list.
      foreach (var trim in brep.Trims)
        if (trim.Edge != null && trim.Edge.EdgeIndex == edgeIndex && trim.TrimType == BrepTrimType.Mated)
          return EdgeClass.Mated;

      foreach (var trim in brep.Trims)
        if (trim.Edge != null && trim.Edge.EdgeIndex == edgeIndex)
          return ClassifyTrim(trim);

      // An index that no trim uses is treated as an outer trim.
      return EdgeClass.OuterTrim;
    }

    internal static EdgeClass ClassifyTrim(BrepTrim t)
    {
      switch (t.TrimType)
      {
        case BrepTrimType.Mated: return EdgeClass.Mated;
        case BrepTrimType.Seam: return EdgeClass.Seam;
        case BrepTrimType.Singular: return EdgeClass.Singular;
        case BrepTrimType.Boundary:
          switch (t.IsoStatus)
          {
            case IsoStatus.North:
            case IsoStatus.South:
            case IsoStatus.East:
            // A boundary trim lying on a side of the surface domain is natural; there is no larger
            // surface behind it to restore.
            case IsoStatus.West: return EdgeClass.Natural;
          }
          if (t.Loop != null && t.Loop.LoopType == BrepLoopType.Inner) return EdgeClass.InnerLoop;
          return EdgeClass.OuterTrim;
        default: return EdgeClass.OuterTrim;
      }
    }

    internal static HashSet<int> WalkOuterTrimSequence(Brep brep, int startEdge)
    {
      // OuterTrim gaps only ever lie inside the outer loop; walk both
      // directions from startEdge's own trim.
      var group = new HashSet<int> { startEdge };
      var startTrim = brep.Trims.Cast<BrepTrim>().FirstOrDefault(
        t => t.Edge != null && t.Edge.EdgeIndex == startEdge
          && t.Loop != null && t.Loop.LoopType == BrepLoopType.Outer);
      // A start edge that has no outer-loop trim is returned alone.
      if (startTrim == null) return group;

      var loop = startTrim.Loop.Trims.Cast<BrepTrim>().ToList();
      int startPos = loop.FindIndex(t => t.TrimIndex == startTrim.TrimIndex);
      if (startPos < 0) return group;

      int n = loop.Count;
      for (int step = 1; step < n; step++)
      {
        var t = loop[(startPos + step) % n];
        // Walking stops at the first trim that is not an outer trim, so only the run of outer
        // trims next to the start is taken. In a loop made only of outer trims both walks cover
        // the whole loop.
        if (t.Edge == null || ClassifyTrim(t) != EdgeClass.OuterTrim) break;
        group.Add(t.Edge.EdgeIndex);
      }
      for (int step = 1; step < n; step++)
      {
        var t = loop[((startPos - step) % n + n) % n];
        if (t.Edge == null || ClassifyTrim(t) != EdgeClass.OuterTrim) break;
        group.Add(t.Edge.EdgeIndex);
      }
      return group;
    }

    public static Brep FullUntrim(Brep brep, double tolerance)
    {
      // A single face gives back its bare surface; more faces are untrimmed one by one and joined.
      if (brep.Faces.Count == 1) return brep.Faces[0].DuplicateSurface()?.ToBrep();

      var parts = new List<Brep>();
      for (int i = 0; i < brep.Faces.Count; i++)
      {
        var b = brep.Faces[i].DuplicateSurface()?.ToBrep();
        if (b != null) parts.Add(b);
      }

      if (parts.Count == 0) return null;
      if (parts.Count == 1) return parts[0];

      var joined = Brep.JoinBreps(parts, tolerance);
      if (joined != null && joined.Length == 1) return joined[0];

      var result = parts[0];
      // If JoinBreps does not give exactly one brep, the parts are joined onto the first part in
      // place.
      for (int i = 1; i < parts.Count; i++) result.Join(parts[i], tolerance, true);
      return result;
    }

    public static Brep PartialUntrim(Brep brep, HashSet<int> edgeIndices, double tolerance,
      out (string type, string detail)[] warnings,
      out (string type, string detail) error)
    {
      warnings = null;
      error = (null, null);

      var warns = new List<(string, string)>();
      var naturalEdges = new List<int>();
      var matedEdges = new List<int>();
      var seamEdges = new List<int>();
      var outOfRange = new List<int>();
      var edgesToRemove = new HashSet<int>();
      var innerLoopIndices = new HashSet<int>();
      var seen = new HashSet<int>();

      foreach (int ei in edgeIndices)
      {
        if (ei < 0 || ei >= brep.Edges.Count) { outOfRange.Add(ei); continue; }
        // Edges already picked up through a whole inner loop or an outer-trim run are skipped, so
        // each loop or run is processed once.
        if (seen.Contains(ei)) continue;
        seen.Add(ei);

        EdgeClass cls = ClassifyEdge(brep, ei);
        switch (cls)
        {
          case EdgeClass.Mated: matedEdges.Add(ei); break;
          case EdgeClass.Natural: naturalEdges.Add(ei); break;
          case EdgeClass.Seam:
          case EdgeClass.Singular: seamEdges.Add(ei); break;
          case EdgeClass.InnerLoop:
            // Selecting any edge of a hole removes the whole hole, and every edge of that hole is
            // marked seen.
            foreach (int li in InnerLoopIndicesForEdge(brep, ei))
            {
              innerLoopIndices.Add(li);
              foreach (var t in brep.Loops[li].Trims)
                if (t.Edge != null) seen.Add(t.Edge.EdgeIndex);
            }
            break;
          case EdgeClass.OuterTrim:
            foreach (int gi in WalkOuterTrimSequence(brep, ei))
            {
              edgesToRemove.Add(gi);
              seen.Add(gi);
            }
            break;
        }
      }

      if (naturalEdges.Count > 0) warns.Add(("Natural Boundary",
        $"Edge(s) {join(naturalEdges)} lie on the natural boundary and cannot be untrimmed."));
      if (matedEdges.Count > 0) warns.Add(("Interior Edge",
        $"Edge(s) {join(matedEdges)} are shared between faces and cannot be untrimmed."));
      if (seamEdges.Count > 0) warns.Add(("Non-Untrimmable",
        $"Edge(s) {join(seamEdges)} are seam or singular edges and cannot be untrimmed."));
      if (outOfRange.Count > 0) warns.Add(("Out Of Range",
        $"Edge index(es) {join(outOfRange)} are out of range."));

      if (edgesToRemove.Count == 0 && innerLoopIndices.Count == 0)
      {
        warns.Add(("Nothing To Untrim", "None of the selected edges are untrimmable."));
        warnings = warns.ToArray();
        // With nothing to untrim, a copy is returned so the caller never gets the input instance
        // back.
        return brep.DuplicateBrep();
      }

      var remainingParts = new List<Brep>();
      int totalHolesRemoved = 0;

      for (int fi = 0; fi < brep.Faces.Count; fi++)
      {
        var face = brep.Faces[fi];
        var faceInner = new HashSet<int>(innerLoopIndices.Where(li => brep.Loops[li].Face.FaceIndex == fi));

        bool faceHasOuterTrimRemovals = face.Loops.Cast<BrepLoop>()
          .Where(l => l.LoopType == BrepLoopType.Outer)
          .SelectMany(l => l.Trims.Cast<BrepTrim>())
          .Any(t => t.Edge != null && edgesToRemove.Contains(t.Edge.EdgeIndex));

        // Faces that need no changes are copied with their trims kept.
        if (!faceHasOuterTrimRemovals && faceInner.Count == 0)
        {
          remainingParts.Add(face.DuplicateFace(false));
          continue;
        }

        var surface = face.DuplicateSurface();
        if (surface == null) continue;

        var domU = surface.Domain(0);
        var domV = surface.Domain(1);

        // The interior point is pulled back to (u,v) so it can pick the right piece of the
        // parameter-space proxy after splitting.
        var interiorPt = FaceInteriorPoint(face);
        face.ClosestPoint(interiorPt, out double proxyU, out double proxyV);
        var proxyTestPt = new Point3d(proxyU, proxyV, 0.0);

        var curves2D = new List<Curve>();

        var outerLoop = face.Loops.Cast<BrepLoop>().FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);

        if (outerLoop != null)
        {
          if (faceHasOuterTrimRemovals)
          {
            // When every edged trim of the outer loop is removed, no outer boundary curve is
            // rebuilt at all.
            if (!outerLoop.Trims.Cast<BrepTrim>().Where(t => t.Edge != null).All(t => edgesToRemove.Contains(t.Edge.EdgeIndex)))
            {
              var merged = RebuildOuterLoop(outerLoop, edgesToRemove, domU, domV, tolerance);
              if (merged != null) curves2D.Add(merged);
            }
          }
          else
          {
            var joined = JoinLoopTrims(outerLoop, tolerance);
            if (joined != null) curves2D.Add(joined);
          }
        }

        foreach (var loop in face.Loops.Cast<BrepLoop>())
        {
          if (loop.LoopType == BrepLoopType.Inner)
          {
            // Selected holes are skipped and counted; each is removed once, because loops are
            // taken per face.
            if (faceInner.Contains(loop.LoopIndex)) { totalHolesRemoved++; continue; }
            var joined = JoinLoopTrims(loop, tolerance);
            if (joined != null) curves2D.Add(joined);
          }
        }

        Brep untrimmedFace = null;
        if (curves2D.Count > 0)
          untrimmedFace = BuildUnifiedProxy(surface, curves2D, proxyTestPt, tolerance);

        // If the proxy split or the trim copy fails, the face falls back to its full untrimmed
        // surface and does not drop out.
        if (untrimmedFace == null) untrimmedFace = surface.ToBrep();
        remainingParts.Add(untrimmedFace);
      }

      if (totalHolesRemoved > 0)
      {
        warns.Add(("Holes Removed", $"{totalHolesRemoved} hole(s) were removed."));
      }

      warnings = warns.Count > 0 ? warns.ToArray() : null;

      if (remainingParts.Count == 0)
      {
        error = ("Untrim Failed", "No faces could be rebuilt.");
        return null;
      }
      if (remainingParts.Count == 1) return remainingParts[0];

      // A single joined result is preferred; otherwise parts are joined one by one onto the first
      // part, which may leave a result made of several pieces.
      var joinedParts = Brep.JoinBreps(remainingParts, tolerance);
      if (joinedParts != null && joinedParts.Length == 1) return joinedParts[0];
      var result = remainingParts[0];
      for (int i = 1; i < remainingParts.Count; i++) result.Join(remainingParts[i], tolerance, true);
      return result;
    }

    internal static Brep BuildUnifiedProxy(Rhino.Geometry.Surface surface, List<Curve> curves2D,
      Point3d proxyTestPt, double tol)
    {
      var domU = surface.Domain(0);
      var domV = surface.Domain(1);

      // The proxy is a planar surface spanning the parameter domain of the
      // real surface, so the 2D trim curves can be used on it directly.
      var c00 = new Point3d(domU.Min, domV.Min, 0.0);
      var c10 = new Point3d(domU.Max, domV.Min, 0.0);
      var c11 = new Point3d(domU.Max, domV.Max, 0.0);
      var c01 = new Point3d(domU.Min, domV.Max, 0.0);

      var proxy = NurbsSurface.CreateFromCorners(c00, c10, c11, c01);
      if (proxy == null) return null;

      // The domain is set again so that proxy (u,v) matches the real surface's parameters,
      // whatever the corners give.
      proxy.SetDomain(0, domU);
      proxy.SetDomain(1, domV);

      var proxyBrep = proxy.ToBrep();

      // Split the proxy with all trim curves at once, keep the piece closest
      // to the test point and copy its trims onto the real surface.
      var parts = proxyBrep.Split(curves2D, tol);
      Brep selected = null;
      if (parts != null && parts.Length > 1)
        selected = PickContaining(parts, proxyTestPt);
      else if (parts != null && parts.Length == 1)
        selected = parts[0];
      if (selected == null || selected.Faces.Count == 0) return null;

      return Brep.CopyTrimCurves(selected.Faces[0], surface, tol);
    }

    internal static Curve RebuildOuterLoop(BrepLoop loop, HashSet<int> removed,
      Interval domU, Interval domV, double tol)
    {
      var trims = loop.Trims.Cast<BrepTrim>().ToList();
      int n = trims.Count;
      if (n == 0) return null;

      // The walk starts at a kept trim so that every gap is opened after at least one kept
      // segment; if all trims are removed, no loop is rebuilt.
      int start = trims.FindIndex(t => t.Edge == null || !removed.Contains(t.Edge.EdgeIndex));
      if (start < 0) return null;

      var segments = new List<Curve>();
      bool inGap = false;
      Point3d gapStart = Point3d.Unset;

      for (int k = 0; k < n; k++)
      {
        var trim = trims[(start + k) % n];
        var c = trim.DuplicateCurve();
        if (c == null) continue;

        bool keep = trim.Edge == null || !removed.Contains(trim.Edge.EdgeIndex);

        if (keep)
        {
          if (inGap)
          {
            var boundary = RouteBoundary(gapStart, c.PointAtStart, domU, domV);
            if (boundary != null) segments.Add(boundary);
            inGap = false;
          }
          segments.Add(c);
        }
        else
        {
          if (!inGap)
          {
            // A gap starts where the last kept segment ends. With the walk starting on a kept
            // trim, segments is never empty here, so the fallback to the start trim is not
            // reached.
            gapStart = segments.Count > 0 ? segments.Last().PointAtEnd
                    : (trims[start].DuplicateCurve()?.PointAtStart ?? Point3d.Origin);
            inGap = true;
          }
        }
      }

      // A gap still open after the last trim wraps round to the first kept segment, which closes
      // the ring.
      if (inGap && segments.Count > 0)
      {
        var boundary = RouteBoundary(gapStart, segments.First().PointAtStart, domU, domV);
        if (boundary != null) segments.Add(boundary);
      }

      if (segments.Count == 0) return null;

      var joined = Curve.JoinCurves(segments, tol);
      if (joined == null || joined.Length == 0) return null;

      // Only the longest joined curve is kept; pieces that failed to join are dropped, and a small
      // opening left over is closed within tolerance.
      var best = joined.OrderByDescending(x => x.GetLength()).First();
      if (!best.IsClosed) best.MakeClosed(tol);
      return best;
    }

    // ── Domain boundary routing ───────────────────────────────────────────────
    //
    // The domain boundary is treated as a closed ring parameterised
    // [0,4): u∈[min,max] on the bottom edge (v==vMin) and top edge
    // (v==vMax), and v∈[vMin,vMax] on the left and right edges (u==uMin /
    // u==uMax). Any point maps to a position on this ring via BndParam;
    // points off the boundary fall onto whichever side their (u,v) is
    // closest to. RouteBoundary then walks the ring forward from one
    // boundary position to another.

    // Map a (u,v) point on the domain rectangle onto the [0,4) ring.
    // Nearest-boundary segment wins.
    internal static double BndParam(double u, double v,
      Interval domU, Interval domV)
    {
      double nu = domU.NormalizedParameterAt(u); // 0 at uMin → 1 at uMax
      double nv = domV.NormalizedParameterAt(v); // 0 at vMin → 1 at vMax

      // Distances to each of the four sides; pick the closest.
      double[] distToU = {
        Math.Abs(v - domV.Min), // bottom edge (full u range)
        Math.Abs(u - domU.Max), // right edge (full v range)
        Math.Abs(v - domV.Max), // top edge (full u range)
        Math.Abs(u - domU.Min), // left edge (full v range)
      };
      int best = 0;
      // On a tie, such as an exact corner, the lower side index wins, so (10,0) maps to 0 + 1.0 =
      // 1.0 on the bottom side.
      for (int s = 1; s < 4; s++)
        if (distToU[s] < distToU[best]) best = s;

      // Sides run counter-clockwise: bottom 0–1 with u rising, right 1–2 with v rising, top 2–3
      // and left 3–4 with the parameter falling. On the domain [0,10]x[0,10], (10,5) maps to 1.5
      // and (5,10) to 2.5.
      switch (best)
      {
        case 0: return nu;
        case 1: return 1.0 + nv;
        case 2: return 2.0 + (1.0 - nu);
        case 3: return 3.0 + (1.0 - nv);
      }
      return 0.0;
    }

    // Inverse of BndParam — given a ring position t in [0, 4), return
    // the corresponding (u,v) 3D point on the domain boundary.
    internal static Point3d BndPoint(double t,
      Interval domU, Interval domV)
    {
      t = ((t % 4.0) + 4.0) % 4.0;
      if (t < 1.0)
        return new Point3d(domU.ParameterAt(t), domV.Min, 0.0);
      if (t < 2.0)
        return new Point3d(domU.Max, domV.ParameterAt(t - 1.0), 0.0);
      if (t < 3.0)
        return new Point3d(domU.ParameterAt(1.0 - (t - 2.0)), domV.Max, 0.0);
      return new Point3d(domU.Min, domV.ParameterAt(1.0 - (t - 3.0)), 0.0);
    }

    // Walk the domain boundary forward from `from` to `to`, emitting one
    // polyline that visits the intermediate corners. When no corner is
    // crossed the loop body adds nothing and only the endpoints remain.
    internal static Curve RouteBoundary(Point3d from, Point3d to,
      Interval domU, Interval domV)
    {
      double aT = BndParam(from.X, from.Y, domU, domV);
      double bT = BndParam(to.X, to.Y, domU, domV);

      var pts = new List<Point3d> { new Point3d(from.X, from.Y, 0.0) };

      // The start point is first snapped onto the boundary side it is closest to, so the polyline
      // leaves the trim end and then runs along the domain edge.
      var aV = BndPoint(aT, domU, domV);
      if (aV.DistanceTo(pts[0]) > 1e-12)
        pts.Add(aV);

      double prev = aT;
      double end = bT;
      // A target at or before the start on the ring is reached by going round once more: from 3.5
      // to 0.5 the end becomes 4.5, so the walk passes the corner at 4, which is uMin,vMin.
      if (end <= prev + 1e-12) end += 4.0;

      // Step forward one corner at a time until the end position is reached.
      for (int guard = 0; guard < 4; guard++) // boundary ring has only 4 segments
      {
        // The next corner is the next whole ring position; a start that already sits on a corner
        // (1.0) steps to 2.0, not to itself.
        double next = Math.Floor(prev) + 1.0;
        if (next <= prev + 1e-12) next += 1.0;
        // Corners within 1e-12 of the end are skipped, so a target lying on a corner is not added
        // twice.
        if (next >= end - 1e-12) break;

        prev = next;
        pts.Add(BndPoint(prev, domU, domV));
      }

      // The end is snapped the same way, and the raw end point is appended after it, so the route
      // closes exactly on the next kept trim.
      var bV = BndPoint(bT, domU, domV);
      if (bV.DistanceTo(pts.Last()) > 1e-12)
        pts.Add(bV);

      // Don't let two nearly-coincident points leak through unchecked.
      var endPt = new Point3d(to.X, to.Y, 0.0);
      if (endPt.DistanceTo(pts.Last()) > 1e-12)
        pts.Add(endPt);

      if (pts.Count < 2) return null;
      return new PolylineCurve(pts);
    }

    // Find InnerLoop indices reachable from an edge via its trims.
    internal static List<int> InnerLoopIndicesForEdge(Brep brep, int edgeIndex)
    {
      var result = new List<int>();
      foreach (var trim in brep.Trims)
      {
        if (trim.Edge == null || trim.Edge.EdgeIndex != edgeIndex) continue;
        if (trim.Loop?.LoopType == BrepLoopType.Inner && !result.Contains(trim.Loop.LoopIndex))
          result.Add(trim.Loop.LoopIndex);
      }
      return result;
    }

    internal static Curve JoinLoopTrims(BrepLoop loop, double tol)
    {
      var curves = loop.Trims.Cast<BrepTrim>()
        .Select(t => t.DuplicateCurve()).Where(c => c != null).ToArray();
      if (curves.Length == 0) return null;
      if (curves.Length == 1)
      {
        var only = curves[0];
        if (!only.IsClosed) only.MakeClosed(tol);
        return only;
      }
      // Trim pieces are joined with ten times the tolerance, to bridge small gaps between 2D
      // trims.
      var joined = Curve.JoinCurves(curves, tol * 10);
      if (joined != null && joined.Length > 0)
      {
        var best = joined.OrderByDescending(c => c.GetLength()).First();
        if (!best.IsClosed) best.MakeClosed(tol * 10);
        return best;
      }
      return null;
    }

    internal static Brep PickContaining(Brep[] pieces, Point3d testPt)
    {
      Brep best = null;
      double bestDist = double.MaxValue;
      foreach (var p in pieces)
      {
        var cp = p.ClosestPoint(testPt);
        double d = cp.DistanceTo(testPt);
        if (d < bestDist) { bestDist = d; best = p; }
      }
      // The piece nearest the test point wins; pieces[0] is returned only when no distance is
      // smaller than MaxValue.
      return best ?? pieces[0];
    }

    // Find a point inside the trimmed face. The parameter-domain midpoint
    // is tried first, then a 9x9 grid of interior samples. If none of
    // those is Interior, fall back to the area-centroid of the face's
    // duplicated geometry, then to the midpoint.
    internal static Point3d FaceInteriorPoint(BrepFace face)
    {
      double midU = face.Domain(0).Mid;
      double midV = face.Domain(1).Mid;
      if (face.IsPointOnFace(midU, midV) == PointFaceRelation.Interior)
        return face.PointAt(midU, midV);

      // The grid uses i/10 for i = 1..9, which gives 81 samples; the domain edges are left out.
      const int N = 10;
      for (int i = 1; i < N; i++)
      {
        double u = face.Domain(0).ParameterAt(i / (double)N);
        for (int j = 1; j < N; j++)
        {
          double v = face.Domain(1).ParameterAt(j / (double)N);
          if (face.IsPointOnFace(u, v) == PointFaceRelation.Interior)
            return face.PointAt(u, v);
        }
      }

      var amp = AreaMassProperties.Compute(face.DuplicateFace(false));
      if (amp != null) return amp.Centroid;

      return face.PointAt(midU, midV);
    }

    internal static string join(List<int> ids) => string.Join(", ", ids);
  }
}
