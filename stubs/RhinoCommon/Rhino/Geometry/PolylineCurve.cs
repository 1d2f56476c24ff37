// Stand-in for the host SDK: Rhino.Geometry.PolylineCurve, a curve through a list of points; parameter
// i is at point i unless the domain is changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class PolylineCurve : Curve
  {
    readonly List<Point3d> _points;
    double[] _t;

    public PolylineCurve() { _points = new List<Point3d>(); _t = new double[0]; }
    public PolylineCurve(IEnumerable<Point3d> points)
    {
      _points = points.ToList();
      _t = Enumerable.Range(0, _points.Count).Select(i => (double)i).ToArray();
    }
    public PolylineCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
    {
      _points = points.ToList();
      _t = parameters.ToArray();
    }
    public PolylineCurve(PolylineCurve other)
    {
      _points = new List<Point3d>(other._points);
      _t = (double[])other._t.Clone();
    }

    public int PointCount => _points.Count;
    public Point3d Point(int index) => _points[index];
    public void SetPoint(int index, Point3d point) => _points[index] = point;
    public double Parameter(int index) => _t[index];
    public void SetParameter(int index, double parameter) => _t[index] = parameter;

    public Polyline ToPolyline() => new Polyline(_points);

    public override Interval Domain
    {
      get => _t.Length < 2 ? new Interval(0, 0) : new Interval(_t[0], _t[_t.Length - 1]);
      set
      {
        var old = Domain;
        for (int i = 0; i < _t.Length; i++) _t[i] = value.ParameterAt(old.NormalizedParameterAt(_t[i]));
      }
    }

    public override int Degree => 1;
    public override int SpanCount => Math.Max(0, _points.Count - 1);
    public override bool IsValid => !Disposed && _points.Count >= 2 && GetLength() > 0;
    public override bool IsClosed => _points.Count >= 4 && _points[0].DistanceTo(_points[_points.Count - 1]) <= Tiny;

    int SpanIndex(double t)
    {
      var n = _t.Length;
      if (t <= _t[0]) return 0;
      if (t >= _t[n - 1]) return n - 2;
      int i = Array.BinarySearch(_t, t);
      if (i < 0) i = ~i - 1;
      return Math.Min(i, n - 2);
    }

    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2)
    {
      d2 = Vector3d.Zero;
      if (_points.Count == 1) { point = _points[0]; d1 = Vector3d.Zero; return; }
      var i = SpanIndex(t);
      var h = _t[i + 1] - _t[i];
      var s = (t - _t[i]) / h;
      point = new Point3d(_points[i].X + s * (_points[i + 1].X - _points[i].X),
                          _points[i].Y + s * (_points[i + 1].Y - _points[i].Y),
                          _points[i].Z + s * (_points[i + 1].Z - _points[i].Z));
      d1 = (_points[i + 1] - _points[i]) / h;
    }

    internal override double[] SpanParameters() => (double[])_t.Clone();

    internal override bool SetEndPoints(Point3d start, Point3d end)
    {
      if (_points.Count < 2) return false;
      _points[0] = start;
      _points[_points.Count - 1] = end;
      return true;
    }

    public override bool Reverse()
    {
      _points.Reverse();
      _t = Enumerable.Reverse(_t).Select(x => -x).ToArray();
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = new Polyline(_points);
      return true;
    }

    public override bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      t = _t.Length > 0 ? _t[0] : 0;
      double best = double.MaxValue;
      for (int i = 0; i < _points.Count - 1; i++)
      {
        var seg = new Line(_points[i], _points[i + 1]);
        var s = seg.Length > 0 ? Math.Max(0, Math.Min(1, seg.ClosestParameter(testPoint))) : 0;
        var d = seg.PointAt(s).DistanceTo(testPoint);
        if (d < best) { best = d; t = _t[i] + s * (_t[i + 1] - _t[i]); }
      }
      return best < double.MaxValue && (maximumDistance <= 0 || best <= maximumDistance);
    }

    public override bool ChangeClosedCurveSeam(double t)
    {
      if (!IsClosed) return false;
      var p = PointAt(t);
      var i = SpanIndex(t);
      var ring = _points.Take(_points.Count - 1).ToList();
      var list = new List<Point3d> { p };
      for (int k = 1; k <= ring.Count; k++) list.Add(ring[(i + k) % ring.Count]);
      if (list[1].DistanceTo(p) <= Tiny) list.RemoveAt(1);
      if (list[list.Count - 1].DistanceTo(p) <= Tiny) list.RemoveAt(list.Count - 1);
      list.Add(p);
      var d = Domain;
      _points.Clear();
      _points.AddRange(list);
      _t = Enumerable.Range(0, _points.Count).Select(k => (double)k).ToArray();
      Domain = d;
      return true;
    }

    public override Curve[] DuplicateSegments()
    {
      var list = new List<Curve>();
      for (int i = 0; i < _points.Count - 1; i++) list.Add(new LineCurve(_points[i], _points[i + 1]));
      return list.ToArray();
    }

    internal override Curve TrimInternal(double t0, double t1)
    {
      var pts = new List<Point3d> { PointAt(t0) };
      var ts = new List<double> { t0 };
      for (int i = 0; i < _t.Length; i++)
        if (_t[i] > t0 + Tiny && _t[i] < t1 - Tiny) { pts.Add(_points[i]); ts.Add(_t[i]); }
      pts.Add(PointAt(t1));
      ts.Add(t1);
      return new PolylineCurve(pts, ts);
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < _points.Count; i++)
      {
        var p = _points[i];
        p.Transform(xform);
        _points[i] = p;
      }
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new PolylineCurve(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(_points);

    public override NurbsCurve ToNurbsCurve()
    {
      var nc = NurbsCurve.Create(false, 1, _points);
      for (int i = 0; i < _t.Length; i++) nc.Knots[i] = _t[i];
      return nc;
    }
  }
}
