// Stand-in for the host SDK: Rhino.Geometry.Collections.NurbsCurvePointList, the control points of a
// NurbsCurve (locations with weights), read and written in place.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public sealed class NurbsCurvePointList : IEnumerable<ControlPoint>
  {
    readonly NurbsCurve _curve;
    internal NurbsCurvePointList(NurbsCurve curve) { _curve = curve; }

    public int Count => _curve.PointCount;

    public ControlPoint this[int index]
    {
      get => new ControlPoint(_curve.Location(index), _curve.Weight(index));
      set => _curve.SetCV(index, value.Location, value.Weight);
    }

    public bool SetPoint(int index, Point3d point) { _curve.SetCV(index, point, _curve.Weight(index)); return true; }
    public bool SetPoint(int index, double x, double y, double z) => SetPoint(index, new Point3d(x, y, z));
    public bool SetPoint(int index, Point3d point, double weight) { _curve.SetCV(index, point, weight); return true; }
    public bool SetPoint(int index, Point4d point) { _curve.SetCV(index, new Point3d(point.X / point.W, point.Y / point.W, point.Z / point.W), point.W); return true; }
    public bool GetPoint(int index, out Point3d point) { point = _curve.Location(index); return true; }
    public bool GetPoint(int index, out Point4d point)
    {
      var p = _curve.Location(index); var w = _curve.Weight(index);
      point = new Point4d(p.X * w, p.Y * w, p.Z * w, w);
      return true;
    }
    public double GetWeight(int index) => _curve.Weight(index);
    public bool SetWeight(int index, double weight) { _curve.SetCV(index, _curve.Location(index), weight); return true; }

    public bool MakeRational() { _curve.Rational = true; return true; }

    /// <summary>
    /// Finds consecutive control points closer than closeTolerance (closeIndices) or stacked
    /// within stackTolerance (stackedIndices); each index names the first point of a pair. True
    /// when any are found.
    /// </summary>
    public bool ValidateSpacing(double closeTolerance, double stackTolerance, out int[] closeIndices, out int[] stackedIndices)
    {
      var close = new List<int>();
      var stacked = new List<int>();
      for (int i = 0; i + 1 < Count; i++)
      {
        double d = _curve.Location(i).DistanceTo(_curve.Location(i + 1));
        if (d <= stackTolerance) stacked.Add(i);
        else if (d < closeTolerance) close.Add(i);
      }
      closeIndices = close.ToArray();
      stackedIndices = stacked.ToArray();
      return close.Count > 0 || stacked.Count > 0;
    }

    public Polyline ControlPolygon() => new Polyline(Enumerable.Range(0, Count).Select(_curve.Location));

    public IEnumerator<ControlPoint> GetEnumerator()
    {
      for (int i = 0; i < Count; i++) yield return this[i];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
