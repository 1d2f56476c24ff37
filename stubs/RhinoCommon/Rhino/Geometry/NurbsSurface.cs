// Stand-in for the host SDK: Rhino.Geometry.NurbsSurface. Keeps degrees, a grid of control points with
// weights and the knots of both directions; evaluation, iso-curves, trimming and the constructors from
// points, corners and planes and interpolation through a grid of points are real. Making surfaces
// compatible, network and rail-revolved surfaces are plain stand-ins returning null.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class NurbsSurface : Surface
  {
    internal int _orderU, _orderV, _countU, _countV;
    internal double[] _cv;        // homogeneous, index 4 * (u * countV + v)
    internal double[] _knotsU, _knotsV;
    readonly NurbsSurfacePointList _points;
    readonly NurbsSurfaceKnotList _ku, _kv;

    /// <summary>
    /// The dimension and isRational arguments are ignored here. Every control point gets three
    /// coordinates and weight 1, whereas RhinoCommon builds a surface of the requested dimension
    /// and rationality.
    /// </summary>
    public static NurbsSurface Create(int dimension, bool isRational, int order0, int order1, int controlPointCount0, int controlPointCount1)
      => new NurbsSurface(order0, order1, controlPointCount0, controlPointCount1);

    internal NurbsSurface(int orderU, int orderV, int countU, int countV)
    {
      _orderU = orderU; _orderV = orderV; _countU = countU; _countV = countV;
      _cv = new double[4 * countU * countV];
      for (int i = 0; i < countU * countV; i++) _cv[4 * i + 3] = 1;
      _knotsU = UniformKnots(orderU - 1, countU);
      _knotsV = UniformKnots(orderV - 1, countV);
      _points = new NurbsSurfacePointList(this);
      _ku = new NurbsSurfaceKnotList(this, 0);
      _kv = new NurbsSurfaceKnotList(this, 1);
    }

    public NurbsSurface(NurbsSurface other) : this(other._orderU, other._orderV, other._countU, other._countV)
    {
      _cv = (double[])other._cv.Clone();
      _knotsU = (double[])other._knotsU.Clone();
      _knotsV = (double[])other._knotsV.Clone();
    }

    internal static double[] UniformKnots(int p, int count)
    {
      var k = new double[Math.Max(0, count + p - 1)];
      for (int i = 0; i < k.Length; i++) k[i] = Math.Max(0, Math.Min(count - p, i - p + 1));
      return k;
    }

    public NurbsSurfacePointList Points => _points;
    public NurbsSurfaceKnotList KnotsU => _ku;
    public NurbsSurfaceKnotList KnotsV => _kv;
    public bool IsRational => Enumerable.Range(0, _countU * _countV).Any(i => Math.Abs(_cv[4 * i + 3] - 1) > 1e-15);
    public override int Degree(int direction) => direction == 0 ? _orderU - 1 : _orderV - 1;

    internal Point3d Location(int u, int v) { var i = 4 * (u * _countV + v); var w = _cv[i + 3]; return new Point3d(_cv[i] / w, _cv[i + 1] / w, _cv[i + 2] / w); }
    internal double Weight(int u, int v) => _cv[4 * (u * _countV + v) + 3];
    internal void SetCV(int u, int v, Point3d p, double w)
    {
      var i = 4 * (u * _countV + v);
      _cv[i] = p.X * w; _cv[i + 1] = p.Y * w; _cv[i + 2] = p.Z * w; _cv[i + 3] = w;
    }

    internal override Interval GetDomain(int direction)
    {
      var k = direction == 0 ? _knotsU : _knotsV;
      var p = Degree(direction);
      return new Interval(k[p - 1], k[k.Length - p]);
    }

    internal override void SetDomainInternal(int direction, Interval domain)
    {
      var k = direction == 0 ? _knotsU : _knotsV;
      var old = GetDomain(direction);
      for (int i = 0; i < k.Length; i++) k[i] = domain.T0 + (k[i] - old.T0) * domain.Length / old.Length;
    }

    internal override double[] SpanParameters(int direction)
    {
      var k = direction == 0 ? _knotsU : _knotsV;
      var p = Degree(direction);
      var list = new List<double>();
      for (int i = p - 1; i <= k.Length - p; i++)
        if (list.Count == 0 || k[i] > list[list.Count - 1]) list.Add(k[i]);
      return list.ToArray();
    }

    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      int pu = Degree(0), pv = Degree(1);
      int su = NurbsCurve.FindSpan(_knotsU, pu, _countU, u);
      int sv = NurbsCurve.FindSpan(_knotsV, pv, _countV, v);
      var nu = NurbsCurve.BasisDerivatives(_knotsU, pu, su, u, 1);
      var nv = NurbsCurve.BasisDerivatives(_knotsV, pv, sv, v, 1);
      var s = new double[4]; var sU = new double[4]; var sV = new double[4];
      for (int i = 0; i <= pu; i++)
        for (int j = 0; j <= pv; j++)
        {
          var idx = 4 * ((su - pu + i) * _countV + (sv - pv + j));
          for (int c = 0; c < 4; c++)
          {
            var cv = _cv[idx + c];
            s[c] += nu[0, i] * nv[0, j] * cv;
            sU[c] += nu[1, i] * nv[0, j] * cv;
            sV[c] += nu[0, i] * nv[1, j] * cv;
          }
        }
      var w = s[3];
      var p0 = new Vector3d(s[0] / w, s[1] / w, s[2] / w);
      point = new Point3d(p0.X, p0.Y, p0.Z);
      du = (new Vector3d(sU[0], sU[1], sU[2]) - sU[3] * p0) / w;
      dv = (new Vector3d(sV[0], sV[1], sV[2]) - sV[3] * p0) / w;
    }

    /// <summary>Iso-curve as a NURBS curve: the grid collapsed by the other direction's basis at the parameter.</summary>
    public override Curve IsoCurve(int direction, double constantParameter)
    {
      // direction 0: curve along u at v = constant; direction 1: curve along v at u = constant
      bool alongU = direction == 0;
      int pc = alongU ? Degree(1) : Degree(0);
      var knots = alongU ? _knotsV : _knotsU;
      int cnt = alongU ? _countV : _countU;
      int span = NurbsCurve.FindSpan(knots, pc, cnt, constantParameter);
      var b = NurbsCurve.BasisDerivatives(knots, pc, span, constantParameter, 0);
      int n = alongU ? _countU : _countV;
      var nc = new NurbsCurve(3, IsRational, (alongU ? Degree(0) : Degree(1)) + 1, n);
      for (int i = 0; i < n; i++)
      {
        var h = new double[4];
        for (int j = 0; j <= pc; j++)
        {
          int other = span - pc + j;
          var idx = alongU ? 4 * (i * _countV + other) : 4 * (other * _countV + i);
          for (int c = 0; c < 4; c++) h[c] += b[0, j] * _cv[idx + c];
        }
        Array.Copy(h, 0, nc._cv, 4 * i, 4);
      }
      nc._knots = (double[])(alongU ? _knotsU : _knotsV).Clone();
      return nc;
    }

    /// <summary>
    /// This stub always returns false. RhinoCommon reports true for a direction whose knots and
    /// control points are periodic.
    /// </summary>
    public override bool IsPeriodic(int direction) => false;

    /// <summary>Row (fixed v index, along u) or column (fixed u index, along v) as a curve.</summary>
    internal NurbsCurve Row(int direction, int index)
    {
      bool alongU = direction == 0;
      int n = alongU ? _countU : _countV;
      var nc = new NurbsCurve(3, false, (alongU ? _orderU : _orderV), n);
      for (int i = 0; i < n; i++)
      {
        var idx = alongU ? 4 * (i * _countV + index) : 4 * (index * _countV + i);
        Array.Copy(_cv, idx, nc._cv, 4 * i, 4);
      }
      nc._knots = (double[])(alongU ? _knotsU : _knotsV).Clone();
      return nc;
    }

    internal static NurbsSurface FromRows(int direction, IList<NurbsCurve> rows, NurbsSurface template)
    {
      // rows along direction, one per index of the other direction
      bool alongU = direction == 0;
      int n = rows[0].PointCount;
      var ns = alongU
        ? new NurbsSurface(rows[0]._order, template._orderV, n, rows.Count)
        : new NurbsSurface(template._orderU, rows[0]._order, rows.Count, n);
      ns._knotsU = alongU ? (double[])rows[0]._knots.Clone() : (double[])template._knotsU.Clone();
      ns._knotsV = alongU ? (double[])template._knotsV.Clone() : (double[])rows[0]._knots.Clone();
      for (int r = 0; r < rows.Count; r++)
        for (int i = 0; i < n; i++)
        {
          var idx = alongU ? 4 * (i * ns._countV + r) : 4 * (r * ns._countV + i);
          Array.Copy(rows[r]._cv, 4 * i, ns._cv, idx, 4);
        }
      return ns;
    }

    public override Surface Trim(Interval u, Interval v)
    {
      NurbsSurface s = this;
      var du = GetDomain(0);
      if (u.Min > du.Min || u.Max < du.Max)
      {
        var rows = Enumerable.Range(0, s._countV).Select(j => (NurbsCurve)s.Row(0, j).Trim(u)).ToList();
        if (rows.Any(r => r == null)) return null;
        s = FromRows(0, rows, s);
      }
      var dv = s.GetDomain(1);
      if (v.Min > dv.Min || v.Max < dv.Max)
      {
        var t = s;
        var cols = Enumerable.Range(0, t._countU).Select(i => (NurbsCurve)t.Row(1, i).Trim(v)).ToList();
        if (cols.Any(r => r == null)) return null;
        s = FromRows(1, cols, t);
      }
      return ReferenceEquals(s, this) ? new NurbsSurface(this) : s;
    }

    public override Surface Reverse(int direction)
    {
      var rows = Enumerable.Range(0, direction == 0 ? _countV : _countU).Select(j => { var r = Row(direction, j); r.Reverse(); return r; }).ToList();
      return FromRows(direction, rows, this);
    }

    public override Surface Transpose()
    {
      var ns = new NurbsSurface(_orderV, _orderU, _countV, _countU);
      ns._knotsU = (double[])_knotsV.Clone();
      ns._knotsV = (double[])_knotsU.Clone();
      for (int i = 0; i < _countU; i++)
        for (int j = 0; j < _countV; j++)
          Array.Copy(_cv, 4 * (i * _countV + j), ns._cv, 4 * (j * _countU + i), 4);
      return ns;
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < _countU; i++)
        for (int j = 0; j < _countV; j++)
        {
          var p = Location(i, j);
          p.Transform(xform);
          SetCV(i, j, p, Weight(i, j));
        }
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new NurbsSurface(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      if (accurate) return base.GetBoundingBox(true);
      var pts = new List<Point3d>();
      for (int i = 0; i < _countU; i++) for (int j = 0; j < _countV; j++) pts.Add(Location(i, j));
      return new BoundingBox(pts);
    }

    public override NurbsSurface ToNurbsSurface() => new NurbsSurface(this);

    /// <summary>Tensor product of two curves; each control point is combine(pointOfA, pointOfB).</summary>
    internal static NurbsSurface FromCurves(NurbsCurve a, NurbsCurve b, Func<Point3d, Point3d, Point3d> combine)
    {
      var ns = new NurbsSurface(a._order, b._order, a.PointCount, b.PointCount);
      ns._knotsU = (double[])a._knots.Clone();
      ns._knotsV = (double[])b._knots.Clone();
      for (int i = 0; i < a.PointCount; i++)
        for (int j = 0; j < b.PointCount; j++)
          ns.SetCV(i, j, combine(a.Location(i), b.Location(j)), a.Weight(i) * b.Weight(j));
      return ns;
    }

    public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree)
    {
      var pts = points?.ToList();
      if (pts == null || uCount < 2 || vCount < 2 || pts.Count != uCount * vCount) return null;
      uDegree = Math.Max(1, Math.Min(uDegree, uCount - 1));
      vDegree = Math.Max(1, Math.Min(vDegree, vCount - 1));
      var ns = new NurbsSurface(uDegree + 1, vDegree + 1, uCount, vCount);
      for (int i = 0; i < uCount; i++)
        for (int j = 0; j < vCount; j++)
          ns.SetCV(i, j, pts[i * vCount + j], 1);
      return ns;
    }

    public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
      => CreateFromCorners(corner1, corner2, corner3, corner4, 0.0);

    /// <summary>
    /// The tolerance is ignored here. The four corners are always written as given, while
    /// RhinoCommon uses the tolerance to decide when an edge collapses.
    /// </summary>
    public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
    {
      var ns = new NurbsSurface(2, 2, 2, 2);
      ns.SetCV(0, 0, corner1, 1);
      ns.SetCV(1, 0, corner2, 1);
      ns.SetCV(1, 1, corner3, 1);
      ns.SetCV(0, 1, corner4, 1);
      return ns;
    }

    public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3)
      => CreateFromCorners(corner1, corner2, corner3, corner3);

    public static NurbsSurface CreateFromPlane(Plane plane, Interval uInterval, Interval vInterval, int uDegree, int vDegree, int uPointCount, int vPointCount)
    {
      var ns = new NurbsSurface(uDegree + 1, vDegree + 1, uPointCount, vPointCount);
      for (int i = 0; i < uPointCount; i++)
        for (int j = 0; j < vPointCount; j++)
          ns.SetCV(i, j, plane.PointAt(uInterval.ParameterAt((double)i / (uPointCount - 1)), vInterval.ParameterAt((double)j / (vPointCount - 1))), 1);
      ns.SetDomainInternal(0, uInterval);
      ns.SetDomainInternal(1, vInterval);
      return ns;
    }

    public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB)
    {
      var a = curveA?.ToNurbsCurve(); var b = curveB?.ToNurbsCurve();
      // This stub returns null when the two curves differ in degree or control-point count, and it
      // takes the u knots from curveA alone. RhinoCommon makes the two curves compatible instead.
      if (a == null || b == null || a.PointCount != b.PointCount || a.Degree != b.Degree) return null;
      var ns = new NurbsSurface(a._order, 2, a.PointCount, 2);
      ns._knotsU = (double[])a._knots.Clone();
      for (int i = 0; i < a.PointCount; i++) { ns.SetCV(i, 0, a.Location(i), a.Weight(i)); ns.SetCV(i, 1, b.Location(i), b.Weight(i)); }
      return ns;
    }

    /// <summary>Interpolates a grid of points (u-major, uniform parameters): each u-row along v, then the
    /// resulting control points along u. Closed directions are not interpolated here (null).</summary>
    public static NurbsSurface CreateThroughPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree, bool uClosed, bool vClosed)
    {
      var pts = points?.ToList();
      // Closed directions always give null here. RhinoCommon interpolates closed directions with
      // periodic surfaces.
      if (pts == null || uCount < 2 || vCount < 2 || pts.Count != uCount * vCount || uClosed || vClosed) return null;
      uDegree = Math.Max(1, Math.Min(uDegree, uCount - 1));
      vDegree = Math.Max(1, Math.Min(vDegree, vCount - 1));
      NurbsCurve Fit(List<Point3d> row, int degree)
        => degree == 1 ? new PolylineCurve(row).ToNurbsCurve() : NurbsCurve.Interpolate(row, degree, CurveKnotStyle.Uniform);
      var rows = Enumerable.Range(0, uCount).Select(i => Fit(pts.GetRange(i * vCount, vCount), vDegree)).ToList();
      if (rows.Any(r => r == null)) return null;
      var columns = Enumerable.Range(0, vCount).Select(j => Fit(rows.Select(r => r.Location(j)).ToList(), uDegree)).ToList();
      if (columns.Any(c => c == null)) return null;
      var ns = new NurbsSurface(uDegree + 1, vDegree + 1, uCount, vCount);
      ns._knotsU = (double[])columns[0]._knots.Clone();
      ns._knotsV = (double[])rows[0]._knots.Clone();
      for (int i = 0; i < uCount; i++)
        for (int j = 0; j < vCount; j++)
          ns.SetCV(i, j, columns[j].Location(i), 1);
      return ns;
    }

    /// <summary>
    /// This stub always returns null with error 3. RhinoCommon builds a network surface from the
    /// curves.
    /// </summary>
    public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> curves, int continuity, double edgeTolerance, double interiorTolerance, double angleTolerance, out int error)
    { error = 3; return null; }
    /// <summary>
    /// This overload likewise always returns null with error 3, unlike RhinoCommon, which fits the
    /// two curve families.
    /// </summary>
    public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> uCurves, int uContinuityStart, int uContinuityEnd, IEnumerable<Curve> vCurves, int vContinuityStart, int vContinuityEnd,
      double edgeTolerance, double interiorTolerance, double angleTolerance, out int error)
    { error = 3; return null; }
    /// <summary>
    /// This stub always returns null, whereas RhinoCommon revolves the profile along the rail.
    /// </summary>
    public static NurbsSurface CreateRailRevolvedSurface(Curve profile, Curve rail, Line axis, bool scaleHeight) => null;
    /// <summary>
    /// This stub always returns null. RhinoCommon returns copies of the surfaces with matching
    /// degrees and knots.
    /// </summary>
    public static NurbsSurface[] MakeCompatible(IEnumerable<Surface> surfaces) => null;
  }
}
