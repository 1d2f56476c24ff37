// Stand-in for the host SDK: Rhino.Geometry.Collections.NurbsCurveKnotList, the knots of a NurbsCurve
// (pointCount + degree - 1 of them), read and written in place. Knot removal is a plain stand-in
// that removes nothing and returns false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public sealed class NurbsCurveKnotList : IEnumerable<double>
  {
    readonly NurbsCurve _curve;
    internal NurbsCurveKnotList(NurbsCurve curve) { _curve = curve; }

    public int Count => _curve._knots.Length;

    public double this[int index]
    {
      get => _curve._knots[index];
      set => _curve._knots[index] = value;
    }

    public int KnotMultiplicity(int index)
    {
      var k = _curve._knots[index];
      return _curve._knots.Count(x => Math.Abs(x - k) <= 1e-14 * Math.Max(1, Math.Abs(k)));
    }

    public bool InsertKnot(double value, int multiplicity)
    {
      var d = _curve.Domain;
      if (value <= d.T0 || value >= d.T1 || multiplicity < 1 || multiplicity > _curve.Degree) return false;
      _curve.InsertKnot(value, multiplicity);
      return true;
    }

    public bool CreateUniformKnots(double knotSpacing)
    {
      if (knotSpacing <= 0) return false;
      int p = _curve.Degree;
      for (int i = 0; i < Count; i++) _curve._knots[i] = knotSpacing * Math.Max(0, Math.Min(_curve.PointCount - p, i - p + 1));
      return true;
    }

    public bool RemoveKnotAt(double t) => false;

    public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)_curve._knots).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
