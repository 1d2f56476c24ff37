// Stand-in for the host SDK: Rhino.Geometry.PolyCurve, a chain of curve segments; each segment covers
// a piece of the polycurve's domain and is evaluated through its own curve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class PolyCurve : Curve
  {
    readonly List<Curve> _segments = new List<Curve>();
    readonly List<double> _t = new List<double>();

    public PolyCurve() { }

    public PolyCurve(PolyCurve other)
    {
      foreach (var s in other._segments) _segments.Add(s.DuplicateCurve());
      _t.AddRange(other._t);
    }

    public int SegmentCount => _segments.Count;
    /// <summary>The segments, as the polycurve holds them (nested polycurves are not expanded).</summary>
    public Curve[] GetSubCurves() => _segments.ToArray();
    public Curve SegmentCurve(int index) => index >= 0 && index < _segments.Count ? _segments[index] : null;
    public bool IsNested => _segments.Any(s => s is PolyCurve);

    public int FindNextGap(int segmentIndex)
    {
      for (int i = Math.Max(1, segmentIndex + 1); i < _segments.Count; i++)
        if (_segments[i - 1].PointAtEnd.DistanceTo(_segments[i].PointAtStart) > 1e-9) return i;
      return 0;
    }

    public int SegmentIndex(double polycurveParameter)
    {
      if (_segments.Count == 0) return -1;
      if (polycurveParameter <= _t[0]) return 0;
      for (int i = 0; i < _segments.Count; i++) if (polycurveParameter < _t[i + 1]) return i;
      return _segments.Count - 1;
    }

    public double SegmentCurveParameter(double polycurveParameter)
    {
      var i = SegmentIndex(polycurveParameter);
      if (i < 0) return RhinoMath.UnsetValue;
      var s = (polycurveParameter - _t[i]) / (_t[i + 1] - _t[i]);
      return _segments[i].Domain.ParameterAt(s);
    }

    public double PolyCurveParameter(int segmentIndex, double segmentCurveParameter)
      => _t[segmentIndex] + _segments[segmentIndex].Domain.NormalizedParameterAt(segmentCurveParameter) * (_t[segmentIndex + 1] - _t[segmentIndex]);

    /// <summary>
    /// This stub rejects only a null curve. RhinoCommon's AppendSegment also fails when the
    /// polycurve is closed, or when it already has segments and the new curve is closed.
    /// </summary>
    public bool AppendSegment(Curve curve)
    {
      if (curve == null) return false;
      var seg = curve.DuplicateCurve();
      if (_t.Count == 0) _t.Add(0.0);
      _segments.Add(seg);
      var len = seg.Domain.Length;
      if (len <= 0) len = 1;
      _t.Add(_t[_t.Count - 1] + len);
      return true;
    }

    /// <summary>
    /// All three Append overloads add the curve unchanged. In RhinoCommon, Append moves the new
    /// segment's start onto the polycurve's end and fails when the polycurve is closed.
    /// </summary>
    public bool Append(Curve curve) => AppendSegment(curve);
    public bool Append(Line line) => AppendSegment(new LineCurve(line));
    public bool Append(Arc arc) => AppendSegment(new ArcCurve(arc));

    public Curve[] Explode()
    {
      var list = new List<Curve>();
      foreach (var s in _segments)
      {
        if (s is PolyCurve pc) list.AddRange(pc.Explode());
        else list.Add(s.DuplicateCurve());
      }
      return list.ToArray();
    }

    public override Curve[] DuplicateSegments() => Explode();

    public override Interval Domain
    {
      get => _t.Count < 2 ? new Interval(0, 0) : new Interval(_t[0], _t[_t.Count - 1]);
      set
      {
        var old = Domain;
        for (int i = 0; i < _t.Count; i++) _t[i] = value.ParameterAt(old.NormalizedParameterAt(_t[i]));
      }
    }

    public override int Degree => _segments.Count == 0 ? 0 : _segments.Max(s => s.Degree);
    public override bool IsValid => !Disposed && _segments.Count > 0 && _segments.All(s => s.IsValid);

    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2)
    {
      var i = SegmentIndex(t);
      var seg = _segments[i];
      var k = seg.Domain.Length / (_t[i + 1] - _t[i]);
      seg.Evaluate(SegmentCurveParameter(t), out point, out d1, out d2);
      d1 *= k;
      d2 *= k * k;
    }

    internal override double[] SpanParameters()
    {
      var list = new List<double>();
      for (int i = 0; i < _segments.Count; i++)
        foreach (var s in _segments[i].SpanParameters())
        {
          var t = PolyCurveParameter(i, s);
          if (list.Count == 0 || t > list[list.Count - 1] + 1e-14) list.Add(t);
        }
      return list.ToArray();
    }

    internal override bool SetEndPoints(Point3d start, Point3d end)
    {
      if (_segments.Count == 0) return false;
      return _segments[0].SetStartPoint(start) && _segments[_segments.Count - 1].SetEndPoint(end);
    }

    public override bool Reverse()
    {
      _segments.Reverse();
      foreach (var s in _segments) s.Reverse();
      var t = _t.Select(x => -x).Reverse().ToList();
      _t.Clear();
      _t.AddRange(t);
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      var pts = new List<Point3d>();
      foreach (var s in Explode())
      {
        if (!s.TryGetPolyline(out var pl)) return false;
        for (int i = pts.Count == 0 ? 0 : 1; i < pl.Count; i++) pts.Add(pl[i]);
      }
      polyline = new Polyline(pts);
      return pts.Count > 0;
    }

    public override double GetLength(Interval subdomain)
    {
      double len = 0;
      for (int i = 0; i < _segments.Count; i++)
      {
        var a = Math.Max(subdomain.Min, _t[i]); var b = Math.Min(subdomain.Max, _t[i + 1]);
        if (b <= a) continue;
        len += _segments[i].GetLength(new Interval(SegmentCurveParameter(a), i == SegmentIndex(b) ? SegmentCurveParameter(b) : _segments[i].Domain.T1));
      }
      return len;
    }

    internal override Curve TrimInternal(double t0, double t1)
    {
      var pc = new PolyCurve();
      for (int i = 0; i < _segments.Count; i++)
      {
        var a = Math.Max(t0, _t[i]); var b = Math.Min(t1, _t[i + 1]);
        if (b - a <= 1e-12 * Math.Max(1, Domain.Length)) continue;
        var s0 = _segments[i].Domain.ParameterAt((a - _t[i]) / (_t[i + 1] - _t[i]));
        var s1 = _segments[i].Domain.ParameterAt((b - _t[i]) / (_t[i + 1] - _t[i]));
        var piece = _segments[i].Trim(s0, s1);
        if (piece != null) pc.AppendSegment(piece);
      }
      if (pc.SegmentCount == 0) return null;
      pc.Domain = new Interval(t0, t1);
      return pc;
    }

    public override bool Transform(Transform xform)
    {
      foreach (var s in _segments) s.Transform(xform);
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new PolyCurve(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var box = BoundingBox.Empty;
      foreach (var s in _segments) box.Union(s.GetBoundingBox(accurate));
      return box;
    }

    /// <summary>Segments as one NURBS curve; lines are raised to the largest degree, other mixed degrees give null.</summary>
    public override NurbsCurve ToNurbsCurve()
    {
      // In RhinoCommon every segment is raised to the highest degree, so mixed degrees still give
      // a NURBS curve rather than null.
      var parts = Explode().Select(c => c.ToNurbsCurve()).ToList();
      if (parts.Count == 0 || parts.Any(p => p == null)) return null;
      int deg = parts.Max(p => p.Degree);
      for (int i = 0; i < parts.Count; i++)
      {
        if (parts[i].Degree == deg) continue;
        if (parts[i].Degree != 1) return null;
        var pts = new List<Point3d>();
        var pl = parts[i];
        for (int j = 0; j < pl.PointCount - 1; j++)
          for (int k = 0; k < deg; k++) pts.Add(pl.Location(j) + (pl.Location(j + 1) - pl.Location(j)) * ((double)k / deg));
        pts.Add(pl.Location(pl.PointCount - 1));
        var raised = new NurbsCurve(3, false, deg + 1, pts.Count);
        for (int j = 0; j < pts.Count; j++) raised.SetCV(j, pts[j], 1);
        var kn = new List<double>();
        for (int j = 0; j < pl.PointCount; j++) for (int k = 0; k < deg; k++) kn.Add(pl._knots[j]);
        raised._knots = kn.ToArray();
        parts[i] = raised;
      }
      // concatenate: knots of each piece shifted onto this curve's segment domains, joints of multiplicity deg
      var knots = new List<double>();
      var cvs = new List<double>();
      var segT = Explode().Length == _segments.Count ? _t : null;
      double offset = Domain.T0;
      for (int i = 0; i < parts.Count; i++)
      {
        var p = parts[i];
        var d = p.Domain;
        var scale = segT != null ? (segT[i + 1] - segT[i]) / d.Length : 1.0;
        var shifted = p._knots.Select(k => offset + (k - d.T0) * scale).ToList();
        if (i == 0) { knots.AddRange(shifted); cvs.AddRange(p._cv); }
        else
        {
          knots.AddRange(shifted.Skip(deg));
          // weights are matched at the joint by scaling the homogeneous points of the next piece
          var w = cvs[cvs.Count - 1] / p._cv[3];
          for (int j = 4; j < p._cv.Length; j++) cvs.Add(p._cv[j] * w);
        }
        offset += d.Length * scale;
      }
      var nc = new NurbsCurve(3, parts.Any(p => p.IsRational), deg + 1, cvs.Count / 4);
      nc._cv = cvs.ToArray();
      nc._knots = knots.ToArray();
      return nc;
    }
  }
}
