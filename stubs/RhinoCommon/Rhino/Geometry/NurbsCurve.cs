// Stand-in for the host SDK: Rhino.Geometry.NurbsCurve. Keeps degree, control points (with weights)
// and knots (one fewer at each end than the textbook vector, as the host stores them); evaluation,
// trimming by knot insertion, interpolation and conversions are real. Degree elevation, making curves
// compatible and spirals are a plain stand-in returning false or null.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class NurbsCurve : Curve
  {
    internal int _order;
    internal double[] _cv;        // homogeneous: x*w, y*w, z*w, w per point
    internal double[] _knots;     // count = pointCount + order - 2
    bool _rational;
    readonly NurbsCurvePointList _pointList;
    readonly NurbsCurveKnotList _knotList;

    public NurbsCurve(int degree, int pointCount) : this(3, false, degree + 1, pointCount) { }

    /// <summary>
    /// The dimension argument is ignored, so the curve is always three-dimensional with four
    /// homogeneous slots per point, whereas Rhino builds a curve of the given dimension.
    /// </summary>
    public NurbsCurve(int dimension, bool rational, int order, int pointCount)
    {
      _order = order;
      _rational = rational;
      _cv = new double[4 * pointCount];
      for (int i = 0; i < pointCount; i++) _cv[4 * i + 3] = 1.0;
      _knots = new double[Math.Max(0, pointCount + order - 2)];
      for (int i = 0; i < _knots.Length; i++) _knots[i] = Math.Max(0, Math.Min(pointCount - order + 1, i - order + 2));
      _pointList = new NurbsCurvePointList(this);
      _knotList = new NurbsCurveKnotList(this);
    }

    public NurbsCurve(NurbsCurve other)
    {
      _order = other._order;
      _rational = other._rational;
      _cv = (double[])other._cv.Clone();
      _knots = (double[])other._knots.Clone();
      _pointList = new NurbsCurvePointList(this);
      _knotList = new NurbsCurveKnotList(this);
    }

    public NurbsCurvePointList Points => _pointList;
    public NurbsCurveKnotList Knots => _knotList;
    public int Order => _order;
    public override int Degree => _order - 1;
    public bool IsRational => _rational || Enumerable.Range(0, PointCount).Any(i => Math.Abs(_cv[4 * i + 3] - 1.0) > 1e-15);
    internal int PointCount => _cv.Length / 4;
    internal bool Rational { set => _rational = value; }

    public override Interval Domain
    {
      get => new Interval(_knots[Degree - 1], _knots[_knots.Length - Degree]);
      set
      {
        var old = Domain;
        for (int i = 0; i < _knots.Length; i++) _knots[i] = value.T0 + (_knots[i] - old.T0) * value.Length / old.Length;
      }
    }

    public override bool IsValid => !Disposed && PointCount >= _order && _order >= 2 && Domain.Length > 0;

    public override bool IsPeriodic
    {
      get
      {
        var p = Degree;
        var n = PointCount;
        if (n < 2 * p || p < 2 && n < 3) return false;
        for (int i = 0; i < p; i++)
          if (Math.Abs(_cv[4 * i] - _cv[4 * (n - p + i)]) > Tiny || Math.Abs(_cv[4 * i + 1] - _cv[4 * (n - p + i) + 1]) > Tiny || Math.Abs(_cv[4 * i + 2] - _cv[4 * (n - p + i) + 2]) > Tiny)
            return false;
        return Math.Abs(_knots[0] - _knots[1]) > Tiny || p == 1;
      }
    }

    #region evaluation
    static double U(double[] k, int j) => j <= 0 ? k[0] : j > k.Length ? k[k.Length - 1] : k[j - 1];
    double U(int j) => U(_knots, j);

    int FindSpan(double t) => FindSpan(_knots, Degree, PointCount, t);

    /// <summary>Span index (textbook numbering) of t for host-style knots.</summary>
    internal static int FindSpan(double[] knots, int p, int count, double t)
    {
      int n = count - 1;
      if (t >= U(knots, n + 1)) { int s = n; while (s > p && U(knots, s) >= U(knots, n + 1)) s--; return s; }
      if (t <= U(knots, p)) { int s = p; while (s < n && U(knots, s + 1) <= U(knots, p)) s++; return s; }
      int lo = p, hi = n + 1;
      while (hi - lo > 1) { int mid = (lo + hi) / 2; if (t < U(knots, mid)) hi = mid; else lo = mid; }
      return lo;
    }

    double[,] BasisDerivatives(int i, double t, int n) => BasisDerivatives(_knots, Degree, i, t, n);

    /// <summary>Basis functions and derivatives (up to n) at t on span i (textbook algorithm A2.3).</summary>
    internal static double[,] BasisDerivatives(double[] knots, int p, int i, double t, int n)
    {
      var ndu = new double[p + 1, p + 1];
      var left = new double[p + 1];
      var right = new double[p + 1];
      ndu[0, 0] = 1.0;
      for (int j = 1; j <= p; j++)
      {
        left[j] = t - U(knots, i + 1 - j);
        right[j] = U(knots, i + j) - t;
        double saved = 0.0;
        for (int r = 0; r < j; r++)
        {
          ndu[j, r] = right[r + 1] + left[j - r];
          var temp = ndu[r, j - 1] / ndu[j, r];
          ndu[r, j] = saved + right[r + 1] * temp;
          saved = left[j - r] * temp;
        }
        ndu[j, j] = saved;
      }
      var ders = new double[n + 1, p + 1];
      for (int j = 0; j <= p; j++) ders[0, j] = ndu[j, p];
      var a = new double[2, p + 1];
      for (int r = 0; r <= p; r++)
      {
        int s1 = 0, s2 = 1;
        a[0, 0] = 1.0;
        for (int k = 1; k <= n; k++)
        {
          double d = 0.0;
          int rk = r - k, pk = p - k;
          if (r >= k) { a[s2, 0] = a[s1, 0] / ndu[pk + 1, rk]; d = a[s2, 0] * ndu[rk, pk]; }
          int j1 = rk >= -1 ? 1 : -rk;
          int j2 = r - 1 <= pk ? k - 1 : p - r;
          for (int j = j1; j <= j2; j++) { a[s2, j] = (a[s1, j] - a[s1, j - 1]) / ndu[pk + 1, rk + j]; d += a[s2, j] * ndu[rk + j, pk]; }
          if (r <= pk) { a[s2, k] = -a[s1, k - 1] / ndu[pk + 1, r]; d += a[s2, k] * ndu[r, pk]; }
          ders[k, r] = d;
          (s1, s2) = (s2, s1);
        }
      }
      int f = p;
      for (int k = 1; k <= n; k++) { for (int j = 0; j <= p; j++) ders[k, j] *= f; f *= p - k; }
      return ders;
    }

    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2)
    {
      int p = Degree;
      int span = FindSpan(t);
      var n = Math.Min(2, p);
      var nd = BasisDerivatives(span, t, n);
      var aw = new double[3, 4];
      for (int k = 0; k <= n; k++)
        for (int j = 0; j <= p; j++)
        {
          var idx = 4 * (span - p + j);
          for (int c = 0; c < 4; c++) aw[k, c] += nd[k, j] * _cv[idx + c];
        }
      double w = aw[0, 3], w1 = aw[1, 3], w2 = aw[2, 3];
      var c0 = new Vector3d(aw[0, 0] / w, aw[0, 1] / w, aw[0, 2] / w);
      var c1 = (new Vector3d(aw[1, 0], aw[1, 1], aw[1, 2]) - w1 * c0) / w;
      var c2 = (new Vector3d(aw[2, 0], aw[2, 1], aw[2, 2]) - 2 * w1 * c1 - w2 * c0) / w;
      point = new Point3d(c0.X, c0.Y, c0.Z);
      d1 = c1;
      d2 = c2;
    }

    internal override double[] SpanParameters()
    {
      var d = Domain;
      var list = new List<double>();
      for (int i = Degree - 1; i <= _knots.Length - Degree; i++)
        if (list.Count == 0 || _knots[i] > list[list.Count - 1]) list.Add(_knots[i]);
      if (list.Count == 1) list.Add(d.T1);
      return list.ToArray();
    }
    #endregion

    internal Point3d Location(int i) { var w = _cv[4 * i + 3]; return new Point3d(_cv[4 * i] / w, _cv[4 * i + 1] / w, _cv[4 * i + 2] / w); }
    internal double Weight(int i) => _cv[4 * i + 3];
    internal void SetCV(int i, Point3d p, double w)
    {
      _cv[4 * i] = p.X * w; _cv[4 * i + 1] = p.Y * w; _cv[4 * i + 2] = p.Z * w; _cv[4 * i + 3] = w;
      if (Math.Abs(w - 1.0) > 1e-15) _rational = true;
    }

    internal override bool SetEndPoints(Point3d start, Point3d end)
    {
      if (IsPeriodic) return false;
      SetCV(0, start, Weight(0));
      SetCV(PointCount - 1, end, Weight(PointCount - 1));
      return true;
    }

    public override bool Reverse()
    {
      int n = PointCount;
      var cv = new double[_cv.Length];
      for (int i = 0; i < n; i++) Array.Copy(_cv, 4 * (n - 1 - i), cv, 4 * i, 4);
      _cv = cv;
      _knots = Enumerable.Reverse(_knots).Select(k => -k).ToArray();
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      if (Degree != 1) return false;
      polyline = new Polyline(Enumerable.Range(0, PointCount).Select(Location));
      return true;
    }

    public override bool TryGetArc(out Arc arc, double tolerance)
    {
      arc = Arc.Unset;
      if (Degree < 2 || !IsRational) return false;
      var a = PointAtStart; var b = PointAt(Domain.Mid); var c = PointAtEnd;
      if (IsClosed)
      {
        var circle = new Circle(a, PointAt(Domain.ParameterAt(1.0 / 3)), PointAt(Domain.ParameterAt(2.0 / 3)));
        if (!circle.IsValid) return false;
        arc = new Arc(circle, 2 * Math.PI);
      }
      else arc = new Arc(a, b, c);
      if (!arc.IsValid) return false;
      var test = arc;
      return SamplePoints(8).All(p => Math.Abs(p.DistanceTo(test.Center) - test.Radius) <= Math.Max(tolerance, 1e-9));
    }

    #region knot insertion and trimming
    /// <summary>Inserts a knot r times (Boehm, textbook algorithm A5.1).</summary>
    internal void InsertKnot(double t, int r)
    {
      for (int k = 0; k < r; k++) InsertKnotOnce(t);
    }

    void InsertKnotOnce(double t)
    {
      int p = Degree, n = PointCount;
      int span = FindSpan(t);
      var cv = new double[4 * (n + 1)];
      for (int i = 0; i <= n; i++)
      {
        double alpha;
        if (i <= span - p) alpha = 1;
        else if (i > span) alpha = 0;
        else alpha = (t - U(i)) / (U(i + p) - U(i));
        for (int c = 0; c < 4; c++)
        {
          var cur = i < n ? _cv[4 * i + c] : 0;
          var prev = i > 0 ? _cv[4 * (i - 1) + c] : 0;
          cv[4 * i + c] = i == 0 ? _cv[c] : i == n ? _cv[4 * (n - 1) + c] : alpha * cur + (1 - alpha) * prev;
        }
      }
      var knots = new List<double>(_knots);
      var at = knots.FindLastIndex(k => k <= t) + 1;
      knots.Insert(at, t);
      _cv = cv;
      _knots = knots.ToArray();
    }

    int Multiplicity(double t) => _knots.Count(k => Math.Abs(k - t) <= 1e-14 * Math.Max(1, Math.Abs(t)));

    internal override Curve TrimInternal(double t0, double t1)
    {
      var nc = new NurbsCurve(this);
      int p = Degree;
      nc.InsertKnot(t0, Math.Max(0, p - nc.Multiplicity(t0)));
      nc.InsertKnot(t1, Math.Max(0, p - nc.Multiplicity(t1)));
      // textbook knot index of the first t0 and the last t1 (in the host's storage)
      int a = Array.FindIndex(nc._knots, k => Math.Abs(k - t0) <= 1e-14 * Math.Max(1, Math.Abs(t0)));
      int b = Array.FindLastIndex(nc._knots, k => Math.Abs(k - t1) <= 1e-14 * Math.Max(1, Math.Abs(t1)));
      if (a < 0 || b < 0 || b <= a) return null;
      var knots = nc._knots.Skip(a).Take(b - a + 1).ToArray();
      int count = knots.Length - p + 1;
      var result = new NurbsCurve(3, nc._rational, nc._order, count);
      Array.Copy(nc._cv, 4 * a, result._cv, 0, 4 * count);
      result._knots = knots;
      return result;
    }
    #endregion

    /// <summary>
    /// Each control point is moved as a Euclidean point and keeps its old weight. For affine
    /// transforms this matches Rhino. For a rational curve under a projective transform it gives a
    /// different curve, because Rhino transforms the homogeneous coordinates and so also changes
    /// the weights.
    /// </summary>
    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < PointCount; i++)
      {
        var p = Location(i);
        p.Transform(xform);
        SetCV(i, p, Weight(i));
      }
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new NurbsCurve(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
      => accurate ? base.GetBoundingBox(true) : new BoundingBox(Enumerable.Range(0, PointCount).Select(Location));

    public override NurbsCurve ToNurbsCurve() => new NurbsCurve(this);

    public double GrevilleParameter(int index)
    {
      double sum = 0;
      for (int i = 0; i < Degree; i++) sum += _knots[index + i];
      return sum / Degree;
    }

    public Point3d GrevillePoint(int index) => PointAt(GrevilleParameter(index));
    public double[] GrevilleParameters() => Enumerable.Range(0, PointCount).Select(GrevilleParameter).ToArray();
    public Point3dList GrevillePoints() => new Point3dList(Enumerable.Range(0, PointCount).Select(GrevillePoint));
    /// <summary>
    /// The flag is ignored here and the same points as GrevillePoints() come back, whereas in Rhino
    /// it chooses which points are returned.
    /// </summary>
    public Point3dList GrevillePoints(bool all) => GrevillePoints();

    /// <summary>
    /// Nothing is elevated in this stub: the curve is left unchanged, and true comes back only when
    /// it already has the desired degree, whereas Rhino raises the degree.
    /// </summary>
    public bool IncreaseDegree(int desiredDegree) => desiredDegree == Degree;
    /// <summary>
    /// This always returns null in this stub, whereas Rhino returns the curves reworked to share
    /// degree and knots.
    /// </summary>
    public static NurbsCurve[] MakeCompatible(IEnumerable<Curve> curves, Point3d startPt, Point3d endPt, int simplifyMethod, int numPoints, double refitTolerance, double angleTolerance) => null;
    /// <summary>
    /// This always returns null in this stub, whereas Rhino builds the spiral.
    /// </summary>
    public static NurbsCurve CreateSpiral(Point3d axisStart, Vector3d axisDir, Point3d radiusPoint, double pitch, double turnCount, double radius0, double radius1) => null;
    /// <summary>
    /// This also always returns null here; the rail and every other argument are ignored.
    /// </summary>
    public static NurbsCurve CreateSpiral(Curve railCurve, double t0, double t1, Point3d radiusPoint, double pitch, double turnCount, double radius0, double radius1, int pointsPerTurn) => null;

    #region constructors
    public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
    {
      var pts = points?.ToList();
      if (pts == null || pts.Count < 2 || degree < 1) return null;
      degree = Math.Min(degree, pts.Count - 1);
      if (periodic)
      {
        if (pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) <= Tiny) pts.RemoveAt(pts.Count - 1);
        int n = pts.Count;
        if (n < degree + 1) return null;
        var pc = new NurbsCurve(3, false, degree + 1, n + degree);
        for (int i = 0; i < n + degree; i++) pc.SetCV(i, pts[i % n], 1.0);
        for (int i = 0; i < pc._knots.Length; i++) pc._knots[i] = i - (degree - 1);
        return pc;
      }
      var nc = new NurbsCurve(3, false, degree + 1, pts.Count);
      for (int i = 0; i < pts.Count; i++) nc.SetCV(i, pts[i], 1.0);
      return nc;
    }

    public static NurbsCurve CreateFromLine(Line line) => new LineCurve(line).ToNurbsCurve();
    public static NurbsCurve CreateFromArc(Arc arc) => FromArc(arc);
    public static NurbsCurve CreateFromCircle(Circle circle) => FromArc(new Arc(circle, 2 * Math.PI));

    /// <summary>Rational quadratic arc in pieces of at most 90 degrees, parameterised by angle.</summary>
    internal static NurbsCurve FromArc(Arc arc)
    {
      var angle = arc.Angle;
      int segs = Math.Max(1, (int)Math.Ceiling(angle / (Math.PI / 2) - 1e-9));
      var dt = angle / segs;
      var w = Math.Cos(dt / 2);
      var pl = arc.Plane; var r = arc.Radius; var a0 = arc.AngleDomain.T0;
      Point3d P(double a, double scale) => pl.Origin + scale * r * Math.Cos(a) * pl.XAxis + scale * r * Math.Sin(a) * pl.YAxis;
      var nc = new NurbsCurve(3, true, 3, 2 * segs + 1);
      for (int s = 0; s < segs; s++)
      {
        var a = a0 + s * dt;
        nc.SetCV(2 * s, P(a, 1), 1);
        nc.SetCV(2 * s + 1, P(a + dt / 2, 1 / w), w);
      }
      nc.SetCV(2 * segs, P(a0 + angle, 1), 1);
      for (int s = 0; s <= segs; s++) { nc._knots[2 * s] = a0 + s * dt; if (2 * s + 1 < nc._knots.Length) nc._knots[2 * s + 1] = a0 + s * dt; }
      return nc;
    }

    /// <summary>Global interpolation through the points (textbook algorithm A9.1).</summary>
    internal static NurbsCurve Interpolate(List<Point3d> pts, int p, CurveKnotStyle style)
    {
      int n = pts.Count;
      var u = new double[n];
      for (int i = 1; i < n; i++)
      {
        var d = pts[i].DistanceTo(pts[i - 1]);
        if (style == CurveKnotStyle.Uniform || style == CurveKnotStyle.UniformPeriodic) d = 1;
        else if (style == CurveKnotStyle.ChordSquareRoot || style == CurveKnotStyle.ChordSquareRootPeriodic) d = Math.Sqrt(d);
        u[i] = u[i - 1] + d;
      }
      var nc = new NurbsCurve(3, false, p + 1, n);
      // averaged knots, stored without the superfluous end knots
      var knots = new double[n + p - 1];
      for (int i = 0; i < p; i++) { knots[i] = u[0]; knots[knots.Length - 1 - i] = u[n - 1]; }
      for (int j = 1; j <= n - p - 1; j++)
      {
        double s = 0;
        for (int i = j; i <= j + p - 1; i++) s += u[i];
        knots[p - 1 + j] = s / p;
      }
      nc._knots = knots;
      var a = new double[n, n];
      for (int k = 0; k < n; k++)
      {
        var span = nc.FindSpan(u[k]);
        var b = nc.BasisDerivatives(span, u[k], 0);
        for (int j = 0; j <= p; j++) a[k, span - p + j] = b[0, j];
      }
      var rhs = new double[n, 3];
      for (int k = 0; k < n; k++) { rhs[k, 0] = pts[k].X; rhs[k, 1] = pts[k].Y; rhs[k, 2] = pts[k].Z; }
      // Gaussian elimination with partial pivoting
      for (int c = 0; c < n; c++)
      {
        int piv = c;
        for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
        if (Math.Abs(a[piv, c]) < 1e-300) return null;
        if (piv != c)
        {
          for (int k = 0; k < n; k++) (a[c, k], a[piv, k]) = (a[piv, k], a[c, k]);
          for (int k = 0; k < 3; k++) (rhs[c, k], rhs[piv, k]) = (rhs[piv, k], rhs[c, k]);
        }
        for (int r = c + 1; r < n; r++)
        {
          var f = a[r, c] / a[c, c];
          if (f == 0) continue;
          for (int k = c; k < n; k++) a[r, k] -= f * a[c, k];
          for (int k = 0; k < 3; k++) rhs[r, k] -= f * rhs[c, k];
        }
      }
      for (int r = n - 1; r >= 0; r--)
      {
        for (int k = 0; k < 3; k++)
        {
          var s = rhs[r, k];
          for (int c = r + 1; c < n; c++) s -= a[r, c] * rhs[c, k];
          rhs[r, k] = s / a[r, r];
        }
      }
      for (int i = 0; i < n; i++) nc.SetCV(i, new Point3d(rhs[i, 0], rhs[i, 1], rhs[i, 2]), 1.0);
      return nc;
    }

    public static NurbsCurve CreateParabolaFromVertex(Point3d vertex, Point3d startPoint, Point3d endPoint)
    {
      // y = k x^2 in the plane through the vertex; the quadratic Bezier between the two points is exact
      if (!FitPlane(new[] { vertex, startPoint, endPoint }, 1e-9, out _)) return null;
      var axis = (startPoint + endPoint) / 2 - vertex;
      var chord = endPoint - startPoint;
      axis = axis - (axis * chord) / (chord * chord) * chord;
      if (axis.IsTiny(1e-12)) return null;
      var pl = new Plane(vertex, chord, axis);
      pl.ClosestParameter(startPoint, out var x0, out var y0);
      pl.ClosestParameter(endPoint, out var x1, out var y1);
      if (Math.Abs(x0) < 1e-12) return null;
      var k = y0 / (x0 * x0);
      var mx = (x0 + x1) / 2;
      var my = y0 + 2 * k * x0 * (mx - x0);
      return Create(false, 2, new[] { startPoint, pl.PointAt(mx, my), endPoint });
    }

    public static NurbsCurve CreateParabolaFromFocus(Point3d focus, Point3d startPoint, Point3d endPoint)
    {
      // the vertex lies on the axis through the focus; with the axis along the focus-to-chord-midpoint
      // normal the parabola is the set of points equidistant from the focus and the directrix
      var mid = (startPoint + endPoint) / 2;
      var chord = endPoint - startPoint;
      var axis = mid - focus;
      axis = axis - (axis * chord) / (chord * chord) * chord;
      if (axis.IsTiny(1e-12)) return null;
      axis.Unitize();
      var pl = new Plane(focus, chord, axis);
      pl.ClosestParameter(startPoint, out var x0, out var y0);
      // x^2 = 4f(y + f) through (x0, y0) with focus at the origin
      var f = (-y0 + Math.Sqrt(y0 * y0 + x0 * x0)) / 2;
      if (f <= 0) return null;
      var vertex = pl.PointAt(0, -f);
      return CreateParabolaFromVertex(vertex, startPoint, endPoint);
    }
    #endregion
  }
}
