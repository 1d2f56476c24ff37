// Stand-in for the host SDK: Rhino.Geometry.Curve, the base of every curve. Evaluation, length,
// closest point, division, trimming, planarity and containment are plain math on the subclasses'
// data (sampled where a closed form is not at hand). Kernel algorithms (offsets, booleans, fillets,
// blends, catenaries, projections onto breps and meshes, rebuilding, simplifying, extending, inflection
// and curvature extremes, conic classification) are a plain stand-in that returns null, false or an
// empty array.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public abstract class Curve : GeometryBase
  {
    protected Curve() { }

    internal const double Tiny = 1e-10;

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Curve;

    #region evaluation (subclasses)
    /// <summary>Point and first two derivatives (with respect to the curve parameter) at t.</summary>
    internal abstract void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2);

    /// <summary>Span boundaries of the curve, increasing, Domain.T0 first and Domain.T1 last.</summary>
    internal abstract double[] SpanParameters();

    public abstract Interval Domain { get; set; }
    public abstract int Degree { get; }

    public virtual int SpanCount => SpanParameters().Length - 1;

    public Interval SpanDomain(int spanIndex)
    {
      var s = SpanParameters();
      return new Interval(s[spanIndex], s[spanIndex + 1]);
    }

    #endregion

    public override bool IsValid => !Disposed && Domain.IsValid && Domain.Length > 0;

    public Point3d PointAt(double t)
    {
      Evaluate(t, out var p, out _, out _);
      return p;
    }

    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);
    public Point3d PointAtMid => PointAt(Domain.Mid);

    public bool SetStartPoint(Point3d point) => SetEndPoints(point, PointAtEnd);
    public bool SetEndPoint(Point3d point) => SetEndPoints(PointAtStart, point);
    /// <summary>
    /// This base version changes nothing and gives false. So SetStartPoint, SetEndPoint and
    /// MakeClosed fail on any curve type that does not override it, whereas RhinoCommon moves the
    /// end points.
    /// </summary>
    internal virtual bool SetEndPoints(Point3d start, Point3d end) => false;

    public Vector3d TangentAt(double t)
    {
      Evaluate(t, out _, out var d1, out var d2);
      if (d1.IsTiny(Tiny)) d1 = d2;
      d1.Unitize();
      return d1;
    }

    public Vector3d TangentAtStart => TangentAt(Domain.T0);
    public Vector3d TangentAtEnd => TangentAt(Domain.T1);

    /// <summary>
    /// Only the point and the first two derivatives are filled in. Any entry past index 2 stays a
    /// zero vector, whereas RhinoCommon returns the actual higher derivatives.
    /// </summary>
    public Vector3d[] DerivativeAt(double t, int derivativeCount)
    {
      Evaluate(t, out var p, out var d1, out var d2);
      var r = new Vector3d[derivativeCount + 1];
      r[0] = new Vector3d(p);
      if (derivativeCount >= 1) r[1] = d1;
      if (derivativeCount >= 2) r[2] = d2;
      return r;
    }

    /// <summary>Derivatives from one side: evaluated a hair's breadth below or above t (inside the domain).</summary>
    public Vector3d[] DerivativeAt(double t, int derivativeCount, CurveEvaluationSide side)
    {
      var d = Domain;
      var h = 1e-9 * Math.Max(1.0, Math.Abs(d.Length));
      if (side == CurveEvaluationSide.Below && t - h >= Math.Min(d.T0, d.T1)) t -= h;
      else if (side == CurveEvaluationSide.Above && t + h <= Math.Max(d.T0, d.T1)) t += h;
      return DerivativeAt(t, derivativeCount);
    }

    public Vector3d CurvatureAt(double t)
    {
      Evaluate(t, out _, out var d1, out var d2);
      var len2 = d1.X * d1.X + d1.Y * d1.Y + d1.Z * d1.Z;
      if (len2 <= Tiny * Tiny) return Vector3d.Zero;
      var tan = d1 / Math.Sqrt(len2);
      var k = d2 - (d2 * tan) * tan;
      return k / len2;
    }

    public bool FrameAt(double t, out Plane plane)
    {
      Evaluate(t, out var p, out _, out _);
      var x = TangentAt(t);
      var k = CurvatureAt(t);
      Vector3d y;
      if (k.IsTiny(1e-12)) { y = Vector3d.CrossProduct(Vector3d.ZAxis, x); if (y.IsTiny(1e-12)) y = Vector3d.CrossProduct(Vector3d.YAxis, x); }
      else y = k;
      plane = new Plane(p, x, y);
      return plane.IsValid;
    }

    public bool PerpendicularFrameAt(double t, out Plane plane)
    {
      var p = PointAt(t);
      var n = TangentAt(t);
      var x = new Vector3d(n);
      x.PerpendicularTo(n);
      x.Unitize();
      plane = new Plane(p, x, Vector3d.CrossProduct(n, x));
      return plane.IsValid;
    }

    /// <summary>Rotation-minimising frames (double reflection) at increasing parameters.</summary>
    public Plane[] GetPerpendicularFrames(IEnumerable<double> parameters)
    {
      var ts = parameters.ToArray();
      if (ts.Length == 0) return new Plane[0];
      var frames = new Plane[ts.Length];
      PerpendicularFrameAt(ts[0], out frames[0]);
      for (int i = 1; i < ts.Length; i++)
      {
        var x0 = frames[i - 1].Origin; var r0 = frames[i - 1].XAxis; var t0 = frames[i - 1].ZAxis;
        var x1 = PointAt(ts[i]); var t1 = TangentAt(ts[i]);
        var v1 = x1 - x0; var c1 = v1 * v1;
        Vector3d rL = r0, tL = t0;
        if (c1 > 1e-24) { rL = r0 - (2 / c1) * (v1 * r0) * v1; tL = t0 - (2 / c1) * (v1 * t0) * v1; }
        var v2 = t1 - tL; var c2 = v2 * v2;
        var r1 = c2 > 1e-24 ? rL - (2 / c2) * (v2 * rL) * v2 : rL;
        r1.Unitize();
        frames[i] = new Plane(x1, r1, Vector3d.CrossProduct(t1, r1));
      }
      return frames;
    }

    #region shape queries
    public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= 1e-9 * Math.Max(1, GetBoundingBox(false).Diagonal.Length);
    public virtual bool IsPeriodic => false;

    public bool IsClosable(double tolerance) => IsClosable(tolerance, 0, 10);
    public bool IsClosable(double tolerance, double minimumAbsoluteSize, double minimumRelativeSize)
    {
      if (IsClosed) return false;
      var gap = PointAtStart.DistanceTo(PointAtEnd);
      if (gap > tolerance) return false;
      var size = GetBoundingBox(false).Diagonal.Length;
      return size > minimumAbsoluteSize && (gap <= 0 || size > minimumRelativeSize * gap);
    }

    public bool MakeClosed(double tolerance)
    {
      if (IsClosed) return true;
      if (PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
      return SetEndPoints(PointAtStart, PointAtStart);
    }

    /// <summary>Points that stand for the curve's shape: span ends plus interior samples of curved spans.</summary>
    internal List<Point3d> SamplePoints(int perSpan = 16)
    {
      var list = new List<Point3d>();
      foreach (var t in SampleParameters(perSpan)) list.Add(PointAt(t));
      return list;
    }

    internal List<double> SampleParameters(int perSpan = 16)
    {
      var s = SpanParameters();
      var n = Degree <= 1 ? 1 : perSpan;
      var list = new List<double>();
      for (int i = 0; i < s.Length - 1; i++)
        for (int j = 0; j < n; j++)
          list.Add(s[i] + (s[i + 1] - s[i]) * j / n);
      list.Add(s[s.Length - 1]);
      return list;
    }

    public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    public bool IsInPlane(Plane testPlane, double tolerance) => SamplePoints(32).All(p => Math.Abs(testPlane.DistanceTo(p)) <= tolerance);

    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);

    public virtual bool TryGetPlane(out Plane plane, double tolerance)
    {
      var pts = SamplePoints();
      return FitPlane(pts, tolerance, out plane);
    }

    /// <summary>Plane through points (Newell normal, or a plane containing a line for collinear points).</summary>
    internal static bool FitPlane(IList<Point3d> pts, double tolerance, out Plane plane)
    {
      plane = Plane.Unset;
      if (pts.Count == 0) return false;
      var c = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
      var n = Vector3d.Zero;
      for (int i = 0; i < pts.Count; i++)
      {
        var a = pts[i] - c; var b = pts[(i + 1) % pts.Count] - c;
        n += Vector3d.CrossProduct(a, b);
      }
      if (n.Length <= 1e-12 * Math.Max(1, pts.Max(p => p.DistanceTo(c))))
      {
        // collinear (or a point): a plane that holds the line, facing world Z where it can
        var far = pts.OrderByDescending(p => p.DistanceTo(pts[0])).First();
        var dir = far - pts[0];
        if (dir.IsTiny(1e-12)) { plane = new Plane(c, Vector3d.ZAxis); return true; }
        var y = Vector3d.CrossProduct(Vector3d.ZAxis, dir);
        if (y.IsTiny(1e-12)) y = Vector3d.CrossProduct(Vector3d.XAxis, dir);
        plane = new Plane(pts[0], dir, y);
        return true;
      }
      n.Unitize();
      plane = new Plane(c, n);
      var pl = plane;
      return pts.All(p => Math.Abs(pl.DistanceTo(p)) <= Math.Max(tolerance, 1e-9));
    }

    public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
    public virtual bool IsLinear(double tolerance)
    {
      var a = PointAtStart; var b = PointAtEnd;
      if (a.DistanceTo(b) <= tolerance) return false;
      var line = new Line(a, b);
      return SamplePoints().All(p => line.DistanceTo(p, false) <= Math.Max(tolerance, 1e-9));
    }

    public bool IsPolyline() => TryGetPolyline(out _);

    /// <summary>
    /// This base version gives false for any curve type that does not override it. RhinoCommon also
    /// recognises other curves whose shape is a polyline.
    /// </summary>
    public virtual bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      return false;
    }

    public bool TryGetPolyline(out Polyline polyline, out double[] parameters)
    {
      parameters = null;
      if (!TryGetPolyline(out polyline)) return false;
      parameters = Degree <= 1 ? SpanParameters() : null;
      return parameters != null && parameters.Length == polyline.Count;
    }

    public bool IsArc() => IsArc(RhinoMath.ZeroTolerance);
    public bool IsArc(double tolerance) => TryGetArc(out _, tolerance);
    public bool IsCircle(double tolerance) => TryGetCircle(out _, tolerance);

    public bool TryGetArc(out Arc arc) => TryGetArc(out arc, RhinoMath.ZeroTolerance);
    /// <summary>
    /// The plane argument is ignored here, so any arc is accepted; RhinoCommon only accepts an arc
    /// that lies in that plane.
    /// </summary>
    public bool TryGetArc(Plane plane, out Arc arc, double tolerance) => TryGetArc(out arc, tolerance);
    /// <summary>
    /// This base version gives false and Arc.Unset for any curve type that does not override it,
    /// whereas RhinoCommon detects arc-shaped curves of any type. TryGetCircle and IsCircle rest on
    /// this, so they fail the same way.
    /// </summary>
    public virtual bool TryGetArc(out Arc arc, double tolerance)
    {
      arc = Arc.Unset;
      return false;
    }

    public bool TryGetCircle(out Circle circle, double tolerance)
    {
      circle = Circle.Unset;
      if (!IsClosed || !TryGetArc(out var arc, tolerance) || !arc.IsCircle) return false;
      circle = new Circle(arc.Plane, arc.Radius);
      return true;
    }

    #endregion

    #region length
    static readonly double[] GaussX = { -0.9061798459386640, -0.5384693101056831, 0.0, 0.5384693101056831, 0.9061798459386640 };
    static readonly double[] GaussW = { 0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891 };

    double SegmentLength(double a, double b)
    {
      double sum = 0, h = (b - a) / 2, m = (a + b) / 2;
      for (int i = 0; i < 5; i++)
      {
        Evaluate(m + h * GaussX[i], out _, out var d1, out _);
        sum += GaussW[i] * d1.Length;
      }
      return sum * h;
    }

    /// <summary>Arc length from Domain.T0 to t.</summary>
    internal double LengthTo(double t) => GetLength(new Interval(Domain.T0, t));

    public double GetLength() => GetLength(Domain);

    /// <summary>
    /// The fractional tolerance is ignored, and the result is the same as GetLength(); RhinoCommon
    /// computes the length to that relative accuracy.
    /// </summary>
    public double GetLength(double fractionalTolerance) => GetLength();

    public virtual double GetLength(Interval subdomain)
    {
      double a = subdomain.Min, b = subdomain.Max;
      if (b <= a) return 0;
      if (Degree <= 1)
      {
        double len = 0;
        var prev = PointAt(a);
        foreach (var s in SpanParameters().Where(s => s > a && s < b).Append(b))
        {
          var p = PointAt(s);
          len += prev.DistanceTo(p);
          prev = p;
        }
        return len;
      }
      double total = 0;
      var cuts = SpanParameters().Where(s => s > a && s < b).Prepend(a).Append(b).ToArray();
      for (int i = 0; i < cuts.Length - 1; i++)
      {
        const int pieces = 16;
        for (int j = 0; j < pieces; j++)
          total += SegmentLength(cuts[i] + (cuts[i + 1] - cuts[i]) * j / pieces, cuts[i] + (cuts[i + 1] - cuts[i]) * (j + 1) / pieces);
      }
      return total;
    }

    public bool LengthParameter(double segmentLength, out double t) => LengthParameter(segmentLength, out t, 1e-8);
    /// <summary>
    /// The fractionalTolerance argument is not read, and bisection always runs to about 1e-14 of
    /// the domain, whereas RhinoCommon uses the given tolerance.
    /// </summary>
    public bool LengthParameter(double segmentLength, out double t, double fractionalTolerance)
    {
      t = Domain.T0;
      var total = GetLength();
      if (segmentLength < -1e-12 || segmentLength > total * (1 + 1e-12) + 1e-12) return false;
      double lo = Domain.T0, hi = Domain.T1;
      if (segmentLength <= 0) { t = lo; return true; }
      if (segmentLength >= total) { t = hi; return true; }
      for (int i = 0; i < 100 && hi - lo > 1e-14 * Math.Max(1, Math.Abs(hi)); i++)
      {
        var mid = 0.5 * (lo + hi);
        if (LengthTo(mid) < segmentLength) lo = mid; else hi = mid;
      }
      t = 0.5 * (lo + hi);
      return true;
    }

    public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);

    public Point3d PointAtLength(double length) => LengthParameter(length, out var t) ? PointAt(t) : Point3d.Unset;
    public Point3d PointAtNormalizedLength(double length) => NormalizedLengthParameter(length, out var t) ? PointAt(t) : Point3d.Unset;
    #endregion

    #region division
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
      if (segmentCount < 1) return null;
      var list = new List<double>();
      var total = GetLength();
      for (int i = 0; i <= segmentCount; i++)
      {
        if (!includeEnds && (i == 0 || i == segmentCount)) continue;
        if (IsClosed && i == segmentCount) continue;
        if (!LengthParameter(total * i / segmentCount, out var t)) return null;
        list.Add(t);
      }
      return list.ToArray();
    }

    public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
    {
      var ts = DivideByCount(segmentCount, includeEnds);
      points = ts?.Select(PointAt).ToArray();
      return ts;
    }

    public double[] DivideByLength(double segmentLength, bool includeEnds) => DivideByLength(segmentLength, includeEnds, false);

    public double[] DivideByLength(double segmentLength, bool includeEnds, bool reverse)
    {
      if (segmentLength <= 0) return null;
      var total = GetLength();
      if (segmentLength > total) return null;
      var list = new List<double>();
      for (double l = 0; l <= total + 1e-12; l += segmentLength)
      {
        var at = reverse ? total - l : l;
        if (!includeEnds && (at <= 1e-12 || at >= total - 1e-12)) continue;
        if (LengthParameter(Math.Max(0, Math.Min(total, at)), out var t)) list.Add(t);
      }
      if (reverse) list.Reverse();
      return list.ToArray();
    }

    public double[] DivideByLength(double segmentLength, bool includeEnds, bool reverse, out Point3d[] points)
    {
      var ts = DivideByLength(segmentLength, includeEnds, reverse);
      points = ts?.Select(PointAt).ToArray();
      return ts;
    }

    #endregion

    #region closest point and distances
    public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);

    public virtual bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      var ts = SampleParameters(32);
      t = ts[0];
      double best = double.MaxValue;
      int bi = 0;
      for (int i = 0; i < ts.Count; i++)
      {
        var d = PointAt(ts[i]).DistanceToSquared(testPoint);
        if (d < best) { best = d; bi = i; }
      }
      double lo = ts[Math.Max(0, bi - 1)], hi = ts[Math.Min(ts.Count - 1, bi + 1)];
      // golden-section refinement on the bracket around the best sample
      const double g = 0.6180339887498949;
      double x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
      double f1 = PointAt(x1).DistanceToSquared(testPoint), f2 = PointAt(x2).DistanceToSquared(testPoint);
      for (int k = 0; k < 100 && hi - lo > 1e-15 * Math.Max(1, Math.Abs(hi)); k++)
      {
        if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = PointAt(x1).DistanceToSquared(testPoint); }
        else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = PointAt(x2).DistanceToSquared(testPoint); }
      }
      t = 0.5 * (lo + hi);
      if (PointAt(ts[bi]).DistanceToSquared(testPoint) < PointAt(t).DistanceToSquared(testPoint)) t = ts[bi];
      return maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance;
    }

    public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
    {
      pointOnThisCurve = Point3d.Unset; pointOnOtherCurve = Point3d.Unset;
      if (otherCurve == null) return false;
      double best = double.MaxValue;
      foreach (var t in SampleParameters(64))
      {
        var p = PointAt(t);
        if (!otherCurve.ClosestPoint(p, out var s)) continue;
        var q = otherCurve.PointAt(s);
        if (p.DistanceTo(q) < best) { best = p.DistanceTo(q); pointOnThisCurve = p; pointOnOtherCurve = q; }
      }
      if (best == double.MaxValue) return false;
      for (int k = 0; k < 20; k++)
      {
        ClosestPoint(pointOnOtherCurve, out var t); pointOnThisCurve = PointAt(t);
        otherCurve.ClosestPoint(pointOnThisCurve, out var s); pointOnOtherCurve = otherCurve.PointAt(s);
      }
      return true;
    }

    /// <summary>Closest points to points and curves among the geometry; other kinds (meshes, breps, ...)
    /// are not measured here.</summary>
    public bool ClosestPoints(IEnumerable<GeometryBase> geometry, out Point3d pointOnCurve, out Point3d pointOnObject, out int whichGeometry)
      => ClosestPoints(geometry, out pointOnCurve, out pointOnObject, out whichGeometry, 0.0);

    public bool ClosestPoints(IEnumerable<GeometryBase> geometry, out Point3d pointOnCurve, out Point3d pointOnObject, out int whichGeometry, double maximumDistance)
    {
      pointOnCurve = pointOnObject = Point3d.Unset; whichGeometry = -1;
      double best = double.MaxValue;
      int index = -1;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        index++;
        Point3d a = Point3d.Unset, b = Point3d.Unset;
        if (g is Point pt && ClosestPoint(pt.Location, out var t)) { a = PointAt(t); b = pt.Location; }
        else if (g is Curve c && !ClosestPoints(c, out a, out b)) continue;
        if (!a.IsValid || a.DistanceTo(b) >= best) continue;
        best = a.DistanceTo(b); pointOnCurve = a; pointOnObject = b; whichGeometry = index;
      }
      return whichGeometry >= 0 && (maximumDistance <= 0 || best <= maximumDistance);
    }

    /// <summary>
    /// The tolerance argument is not read here. Both curves are sampled (64 points per curved span)
    /// and projected onto the other curve, so the extremes are only as fine as those samples,
    /// whereas RhinoCommon computes them to the given tolerance.
    /// </summary>
    public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance,
      out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB,
      out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB)
    {
      maxDistance = maxDistanceParameterA = maxDistanceParameterB = 0;
      minDistance = minDistanceParameterA = minDistanceParameterB = 0;
      if (curveA == null || curveB == null) return false;
      maxDistance = double.MinValue; minDistance = double.MaxValue;
      void Scan(Curve from, Curve to, bool swap, ref double maxD, ref double maxA, ref double maxB, ref double minD, ref double minA, ref double minB)
      {
        foreach (var t in from.SampleParameters(64))
        {
          var p = from.PointAt(t);
          to.ClosestPoint(p, out var s);
          var d = p.DistanceTo(to.PointAt(s));
          var ta = swap ? s : t; var tb = swap ? t : s;
          if (d > maxD) { maxD = d; maxA = ta; maxB = tb; }
          if (d < minD) { minD = d; minA = ta; minB = tb; }
        }
      }
      Scan(curveA, curveB, false, ref maxDistance, ref maxDistanceParameterA, ref maxDistanceParameterB, ref minDistance, ref minDistanceParameterA, ref minDistanceParameterB);
      Scan(curveB, curveA, true, ref maxDistance, ref maxDistanceParameterA, ref maxDistanceParameterB, ref minDistance, ref minDistanceParameterA, ref minDistanceParameterB);
      return true;
    }

    /// <summary>Parameters where the curve is extreme along a direction (sampled sign changes of the derivative).</summary>
    public double[] ExtremeParameters(Vector3d direction)
    {
      var ts = SampleParameters(64);
      var result = new List<double>();
      double Dot(double t) { Evaluate(t, out _, out var d1, out _); return d1 * direction; }
      for (int i = 0; i < ts.Count - 1; i++)
      {
        double a = ts[i], b = ts[i + 1], fa = Dot(a), fb = Dot(b);
        if (fa == 0) { result.Add(a); continue; }
        if (fa * fb > 0) continue;
        for (int k = 0; k < 60; k++) { var m = 0.5 * (a + b); var fm = Dot(m); if (fa * fm <= 0) { b = m; fb = fm; } else { a = m; fa = fm; } }
        result.Add(0.5 * (a + b));
      }
      return result.Distinct().ToArray();
    }
    #endregion

    #region regions
    Point3d[] PlanarPolygon(Plane plane)
    {
      return SamplePoints(32).Select(p => { plane.ClosestParameter(p, out var u, out var v); return new Point3d(u, v, 0); }).ToArray();
    }

    internal static bool PolygonContains(Point3d[] poly, double x, double y)
    {
      bool inside = false;
      for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
      {
        if ((poly[i].Y > y) != (poly[j].Y > y) &&
            x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
          inside = !inside;
      }
      return inside;
    }

    public PointContainment Contains(Point3d testPoint) => Contains(testPoint, Plane.WorldXY, RhinoMath.SqrtEpsilon);
    public PointContainment Contains(Point3d testPoint, Plane plane) => Contains(testPoint, plane, RhinoMath.SqrtEpsilon);

    public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
    {
      if (!IsClosed) return PointContainment.Unset;
      if (ClosestPoint(testPoint, out var t))
      {
        plane.ClosestParameter(testPoint, out var pu, out var pv);
        plane.ClosestParameter(PointAt(t), out var cu, out var cv);
        if (Math.Sqrt((pu - cu) * (pu - cu) + (pv - cv) * (pv - cv)) <= tolerance) return PointContainment.Coincident;
      }
      plane.ClosestParameter(testPoint, out var x, out var y);
      return PolygonContains(PlanarPolygon(plane), x, y) ? PointContainment.Inside : PointContainment.Outside;
    }

    public CurveOrientation ClosedCurveOrientation(Plane plane)
    {
      if (!IsClosed) return CurveOrientation.Undefined;
      var poly = PlanarPolygon(plane);
      double area = 0;
      for (int i = 0; i < poly.Length - 1; i++) area += poly[i].X * poly[i + 1].Y - poly[i + 1].X * poly[i].Y;
      if (Math.Abs(area) < 1e-16) return CurveOrientation.Undefined;
      return area > 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
    }

    public static RegionContainment PlanarClosedCurveRelationship(Curve curveA, Curve curveB, Plane testPlane, double tolerance)
    {
      var a = curveA.SamplePoints(16); var b = curveB.SamplePoints(16);
      var aInB = a.Select(p => curveB.Contains(p, testPlane, tolerance)).ToArray();
      var bInA = b.Select(p => curveA.Contains(p, testPlane, tolerance)).ToArray();
      bool aIn = aInB.Any(c => c == PointContainment.Inside), aOut = aInB.Any(c => c == PointContainment.Outside);
      bool bIn = bInA.Any(c => c == PointContainment.Inside), bOut = bInA.Any(c => c == PointContainment.Outside);
      if ((aIn && aOut) || (bIn && bOut)) return RegionContainment.MutualIntersection;
      if (aIn) return RegionContainment.AInsideB;
      if (bIn) return RegionContainment.BInsideA;
      return RegionContainment.Disjoint;
    }

    #endregion

    #region editing (subclasses)
    public abstract bool Reverse();

    /// <summary>Sub-curve on an increasing interval inside the domain.</summary>
    internal abstract Curve TrimInternal(double t0, double t1);

    public Curve Trim(double t0, double t1)
    {
      var d = Domain;
      if (t0 > t1 && IsClosed)
      {
        var pc = new PolyCurve();
        var a = TrimInternal(t0, d.T1); var b = TrimInternal(d.T0, t1);
        if (a != null) pc.AppendSegment(a);
        if (b != null) pc.AppendSegment(b);
        return pc.SegmentCount > 0 ? pc : null;
      }
      var lo = Math.Max(Math.Min(t0, t1), d.T0);
      var hi = Math.Min(Math.Max(t0, t1), d.T1);
      if (hi - lo <= 1e-12 * Math.Max(1, d.Length)) return null;
      return TrimInternal(lo, hi);
    }

    public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);

    public Curve Trim(CurveEnd side, double length)
    {
      var total = GetLength();
      if (length >= total) return null;
      LengthParameter(length, out var ta);
      LengthParameter(total - length, out var tb);
      switch (side)
      {
        case CurveEnd.Start: return Trim(ta, Domain.T1);
        case CurveEnd.End: return Trim(Domain.T0, tb);
        case CurveEnd.Both: return ta < tb ? Trim(ta, tb) : null;
        default: return DuplicateCurve();
      }
    }

    public Curve[] Split(double t)
    {
      if (!Domain.IncludesParameter(t) || t <= Domain.T0 || t >= Domain.T1)
      {
        if (IsClosed && Domain.IncludesParameter(t)) return new[] { Trim(t, t) ?? DuplicateCurve() };
        return null;
      }
      return new[] { Trim(Domain.T0, t), Trim(t, Domain.T1) };
    }

    public Curve[] Split(IEnumerable<double> t)
    {
      var ts = t.Where(x => x > Domain.T0 && x < Domain.T1).Distinct().OrderBy(x => x).ToList();
      if (ts.Count == 0) return new[] { DuplicateCurve() };
      var parts = new List<Curve>();
      if (IsClosed)
      {
        for (int i = 0; i < ts.Count - 1; i++) parts.Add(Trim(ts[i], ts[i + 1]));
        parts.Add(ts.Count == 1 ? Trim(ts[0], ts[0]) : Trim(ts[ts.Count - 1], ts[0]));
      }
      else
      {
        ts.Insert(0, Domain.T0); ts.Add(Domain.T1);
        for (int i = 0; i < ts.Count - 1; i++) parts.Add(Trim(ts[i], ts[i + 1]));
      }
      return parts.Where(c => c != null).ToArray();
    }

    /// <summary>
    /// This base version gives false for any curve type that does not override it. RhinoCommon
    /// moves the start of a closed curve to t.
    /// </summary>
    public virtual bool ChangeClosedCurveSeam(double t) => false;

    public Curve DuplicateCurve() => (Curve)Duplicate();

    public virtual Curve[] DuplicateSegments() => new[] { DuplicateCurve() };

    public abstract NurbsCurve ToNurbsCurve();

    /// <summary>JSON of the NURBS form: degree, knots and homogeneous control points.</summary>
    internal override string JsonData()
    {
      var n = ToNurbsCurve();
      return n == null ? null : $"{{\"type\":\"{GetType().Name}\",\"degree\":{n.Degree},\"knots\":{JsonNumbers(n._knots)},\"points\":{JsonNumbers(n._cv)}}}";
    }
    public NurbsCurve ToNurbsCurve(Interval subdomain) => Trim(subdomain)?.ToNurbsCurve();

    /// <summary>
    /// Both modes box sampled curve points, 64 per curved span when accurate and 16 otherwise. The
    /// box can therefore fall slightly inside the true extent of a curved span. RhinoCommon's
    /// accurate box is tight, and its fast box always encloses the whole curve.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(SamplePoints(accurate ? 64 : 16));

    public static Curve ProjectToPlane(Curve curve, Plane plane)
    {
      var dup = curve?.DuplicateCurve();
      if (dup == null || !dup.Transform(Geometry.Transform.PlanarProjection(plane))) return null;
      return dup;
    }

    /// <summary>A polyline close enough to draw: 2 degrees of turning and 1/1000 of the size per segment at most.</summary>
    public Polyline MeshCurveForDisplay() => ToPolyline(1e-3 * GetBoundingBox(false).Diagonal.Length, RhinoMath.ToRadians(2.0), 0, 0)?.ToPolyline();

    public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
      => ToPolyline(0, 0, angleTolerance, 0, 0, tolerance, minimumLength, maximumLength, true);

    public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
      double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint)
      => ToPolyline(mainSegmentCount, subSegmentCount, maxAngleRadians, maxChordLengthRatio, maxAspectRatio, tolerance, minEdgeLength, maxEdgeLength, keepStartPoint, Domain);

    /// <summary>Samples the curve: each span is cut until the turning angle and chord height fit the limits.</summary>
    public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
      double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint, Interval curveDomain)
    {
      // maxChordLengthRatio, maxAspectRatio, minEdgeLength and keepStartPoint are never read here,
      // whereas RhinoCommon honours them.
      var sub = Trim(curveDomain) ?? this;
      var spans = sub.SpanParameters().ToList();
      if (mainSegmentCount > 0)
      {
        spans = Enumerable.Range(0, mainSegmentCount + 1).Select(i => sub.Domain.ParameterAt((double)i / mainSegmentCount)).ToList();
      }
      var ts = new List<double> { spans[0] };
      for (int i = 0; i < spans.Count - 1; i++)
      {
        int n = 1;
        if (sub.Degree > 1)
        {
          var len = sub.GetLength(new Interval(spans[i], spans[i + 1]));
          var turn = Vector3d.VectorAngle(sub.TangentAt(spans[i]), sub.TangentAt(spans[i + 1]));
          if (maxAngleRadians > 0) n = Math.Max(n, (int)Math.Ceiling(turn / maxAngleRadians));
          if (tolerance > 0)
          {
            var k = Math.Max(sub.CurvatureAt(spans[i]).Length, sub.CurvatureAt(0.5 * (spans[i] + spans[i + 1])).Length);
            if (k > 0) n = Math.Max(n, (int)Math.Ceiling(len / Math.Sqrt(8 * tolerance / k)));
          }
          if (maxEdgeLength > 0) n = Math.Max(n, (int)Math.Ceiling(len / maxEdgeLength));
          if (n == 1) n = 8;
          n = Math.Min(n, 4096);
        }
        if (subSegmentCount > 0) n = Math.Max(n, subSegmentCount);
        for (int j = 1; j <= n; j++) ts.Add(spans[i] + (spans[i + 1] - spans[i]) * j / n);
      }
      return new PolylineCurve(ts.Select(sub.PointAt));
    }
    #endregion

    #region constructors
    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points) => CreateControlPointCurve(points, 3);

    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
    {
      var pts = points?.ToList();
      if (pts == null || pts.Count < 2) return null;
      degree = Math.Max(1, Math.Min(degree, pts.Count - 1));
      if (degree == 1) return new PolylineCurve(pts);
      return NurbsCurve.Create(false, degree, pts);
    }

    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
      => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);

    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
      => CreateInterpolatedCurve(points, degree, knots, Vector3d.Unset, Vector3d.Unset);

    /// <summary>
    /// startTangent and endTangent are never read here, so the end directions are not constrained
    /// as they are in RhinoCommon.
    /// </summary>
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
    {
      var pts = points?.ToList();
      if (pts == null || pts.Count < 2) return null;
      for (int i = pts.Count - 1; i > 0; i--) if (pts[i].DistanceTo(pts[i - 1]) <= Tiny) pts.RemoveAt(i);
      if (pts.Count < 2) return null;
      degree = Math.Max(1, Math.Min(degree, pts.Count - 1));
      if (degree == 1) return new PolylineCurve(pts);
      return NurbsCurve.Interpolate(pts, degree, knots);
    }

    /// <summary>Joins curves whose ends meet within the tolerance into polycurves (greedy chaining).</summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0, false);
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);

    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
    {
      if (inputCurves == null) return new Curve[0];
      var tol = Math.Max(joinTolerance, 1e-9);
      var pool = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
      var result = new List<Curve>();
      while (pool.Count > 0)
      {
        var chain = new List<Curve> { pool[0] };
        pool.RemoveAt(0);
        bool grew = true;
        while (grew && !(chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol))
        {
          grew = false;
          var end = chain[chain.Count - 1].PointAtEnd;
          var start = chain[0].PointAtStart;
          for (int i = 0; i < pool.Count && !grew; i++)
          {
            var c = pool[i];
            if (c.PointAtStart.DistanceTo(end) <= tol) { chain.Add(c); grew = true; }
            else if (!preserveDirection && c.PointAtEnd.DistanceTo(end) <= tol) { c.Reverse(); chain.Add(c); grew = true; }
            else if (c.PointAtEnd.DistanceTo(start) <= tol) { chain.Insert(0, c); grew = true; }
            else if (!preserveDirection && c.PointAtStart.DistanceTo(start) <= tol) { c.Reverse(); chain.Insert(0, c); grew = true; }
            if (grew) pool.RemoveAt(i);
          }
        }
        if (chain.Count == 1) { result.Add(chain[0]); continue; }
        var pc = new PolyCurve();
        foreach (var c in chain) pc.AppendSegment(c);
        result.Add(pc);
      }
      return result.ToArray();
    }

    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection, out int[] key)
    {
      var list = inputCurves?.ToList() ?? new List<Curve>();
      var joined = JoinCurves(list, joinTolerance, preserveDirection);
      key = new int[list.Count];
      for (int i = 0; i < list.Count; i++)
      {
        key[i] = -1;
        var mid = list[i]?.PointAt(list[i].Domain.Mid) ?? Point3d.Unset;
        for (int j = 0; j < joined.Length && key[i] < 0; j++)
          if (joined[j].ClosestPoint(mid, out var t) && joined[j].PointAt(t).DistanceTo(mid) <= Math.Max(joinTolerance, 1e-9)) key[i] = j;
      }
      return joined;
    }
    #endregion

    #region kernel stand-ins (null, false or an empty array)
    public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => null;
    public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => null;
    public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, double angleTolerance, bool loose, CurveOffsetCornerStyle cornerStyle, CurveOffsetEndStyle endStyle) => null;
    public Curve[] OffsetOnSurface(Surface surface, double distance, double fittingTolerance) => null;
    public Curve[] OffsetOnSurface(BrepFace face, double distance, double fittingTolerance) => null;
    public Curve[] OffsetOnSurface(Surface surface, Point2d throughPoint, double fittingTolerance) => null;
    public Curve RibbonOffset(double distance, double blendRadius, Point3d directionPoint, Vector3d normal, double tolerance) => null;
    public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => null;
    public Curve Extend(CurveEnd side, CurveExtensionStyle style, IEnumerable<GeometryBase> geometry) => null;
    public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents) => null;
    public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => null;
    public Curve Fair(double distanceTolerance, double angleTolerance, int clampStart, int clampEnd, int iterations) => null;
    public Curve[] PullToBrepFace(BrepFace face, double tolerance) => new Curve[0];
    public PolylineCurve PullToMesh(Mesh mesh, double tolerance) => null;
    public Point3d[] InflectionPoints() => null;
    public Point3d[] InflectionPoints(out double[] parameters) { parameters = null; return null; }
    public Point3d[] MaxCurvaturePoints() => null;
    public Point3d[] MaxCurvaturePoints(out double[] parameters) { parameters = null; return null; }
    public bool GetLocalPerpPoint(Point3d testPoint, double seedParmameter, out double curveParameter) { curveParameter = seedParmameter; return false; }
    public bool GetLocalTangentPoint(Point3d testPoint, double seedParmameter, out double curveParameter) { curveParameter = seedParmameter; return false; }
    public bool RemoveShortSegments(double tolerance) => false;
    public ConicSectionType GetConicSectionType(out Point3d focus1, out Point3d focus2, out Point3d center)
    { focus1 = focus2 = center = Point3d.Unset; return ConicSectionType.Unknown; }

    /// <summary>
    /// Only the tangent direction is compared at span boundaries, with a 1e-6 radian threshold. C0
    /// requests therefore never find anything, and C1 or G2 requests behave like G1, with no check
    /// of speed or curvature, whereas RhinoCommon tests the kind of continuity that was asked for.
    /// </summary>
    public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
    {
      t = RhinoMath.UnsetValue;
      foreach (var s in SpanParameters())
      {
        if (s <= Math.Min(t0, t1) || s >= Math.Max(t0, t1)) continue;
        var before = TangentAt(s - 1e-9 * Math.Max(1, Domain.Length));
        var after = TangentAt(s + 1e-9 * Math.Max(1, Domain.Length));
        if (continuityType == Continuity.C0_continuous || continuityType == Continuity.C0_locus_continuous) continue;
        if (Vector3d.VectorAngle(before, after) > 1e-6) { t = s; return true; }
      }
      return false;
    }

    public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance) => new Curve[0];
    public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance) => new Curve[0];
    public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance) => new Curve[0];
    public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance) => new Curve[0];
    public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance) => null;
    public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, IEnumerable<Point3d> points, bool combineRegions, double tolerance) => null;
    public static Curve[] CreateFilletCurves(Curve curve0, Point3d point0, Curve curve1, Point3d point1, double radius, bool join, bool trim, bool arcExtension, double tolerance, double angleTolerance) => new Curve[0];
    public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance) => null;
    public static bool GetFilletPoints(Curve curve0, Curve curve1, double radius, double t0Base, double t1Base, out double t0, out double t1, out Plane filletPlane)
    { t0 = t0Base; t1 = t1Base; filletPlane = Plane.Unset; return false; }
    public static Curve CreateArcLineArcBlend(Point3d startPt, Vector3d startDir, Point3d endPt, Vector3d endDir, double radius) => null;
    public static Curve[] CreateMatchCurve(Curve curve0, bool reverse0, BlendContinuity continuity, Curve curve1, bool reverse1, PreserveEnd preserve, bool average) => null;
    public static Curve CreateCatenaryCurveFromApex(Point3d pointA, Point3d pointB, Vector3d gravity, Point3d apex, bool fitNurbs, int pointCount,
      out Point3d extremum, out double gravityExtent, out double axisExtent1, out double axisExtent2)
    { extremum = Point3d.Unset; gravityExtent = axisExtent1 = axisExtent2 = 0; return null; }
    public static Curve CreateCatenaryCurveFromLength(Point3d pointA, Point3d pointB, Vector3d gravity, double length, bool fitNurbs, int pointCount,
      out Point3d extremum, out double gravityExtent, out double axisExtent1, out double axisExtent2)
    { extremum = Point3d.Unset; gravityExtent = axisExtent1 = axisExtent2 = 0; return null; }
    public static Curve CreateCatenaryCurveThroughPoint(Point3d pointA, Point3d pointB, Vector3d gravity, Point3d throughPoint, bool fitNurbs, int pointCount,
      out Point3d extremum, out double gravityExtent, out double axisExtent1, out double axisExtent2)
    { extremum = Point3d.Unset; gravityExtent = axisExtent1 = axisExtent2 = 0; return null; }
    public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance) => new Curve[0];
    public static Curve[] ProjectToBrep(IEnumerable<Curve> curves, IEnumerable<Brep> breps, Vector3d direction, double tolerance) => new Curve[0];
    public static Curve[] ProjectToMesh(Curve curve, Mesh mesh, Vector3d direction, double tolerance) => new Curve[0];
    public static Curve[] ProjectToMesh(IEnumerable<Curve> curves, IEnumerable<Mesh> meshes, Vector3d direction, double tolerance) => new Curve[0];
    public static Curve[] PullToBrepFace(Curve curve, BrepFace face, double tolerance) => new Curve[0];
    #endregion
  }
}
