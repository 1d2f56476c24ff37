// Stand-in for the host SDK: Rhino.Geometry.Collections.NurbsSurfaceKnotList, the knots of one direction
// of a NurbsSurface, read and written in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public sealed class NurbsSurfaceKnotList : IEnumerable<double>
  {
    readonly NurbsSurface _surface;
    readonly int _direction;
    internal NurbsSurfaceKnotList(NurbsSurface surface, int direction) { _surface = surface; _direction = direction; }

    double[] Knots => _direction == 0 ? _surface._knotsU : _surface._knotsV;

    public int Count => Knots.Length;

    public double this[int index]
    {
      get => Knots[index];
      set => Knots[index] = value;
    }

    public int KnotMultiplicity(int index)
    {
      var k = Knots[index];
      return Knots.Count(x => Math.Abs(x - k) <= 1e-14 * Math.Max(1, Math.Abs(k)));
    }

    public bool CreateUniformKnots(double knotSpacing)
    {
      if (knotSpacing <= 0) return false;
      var count = _direction == 0 ? _surface._countU : _surface._countV;
      var u = NurbsSurface.UniformKnots(_surface.Degree(_direction), count);
      for (int i = 0; i < u.Length; i++) Knots[i] = u[i] * knotSpacing;
      return true;
    }

    public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)Knots).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
