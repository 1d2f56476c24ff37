// Stand-in for the host SDK: the loft behind Brep.CreateFromLoft, for sections alike in structure only
// (their NURBS forms share degree, weights and knots over a common domain, as circles do). Each column of control points runs
// through the sections: straight for a Straight loft, with the sections as control points for a Loose
// one, interpolated (uniform parameters) otherwise; the sections are then exact iso-curves. Sections
// that differ need the kernel's matching of their structure: null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  internal static class Loft
  {
    /// <summary>The surface along the sections (u) and across them (v).</summary>
    public static NurbsSurface Create(IEnumerable<Curve> curves, LoftType loftType)
    {
      var sections = curves?.Select(c => c?.ToNurbsCurve()).ToList();
      if (sections == null || sections.Count < 2 || sections.Any(s => s == null))
        return null;
      var first = sections[0];
      // Knots are compared over a common domain (a linear change of parameter keeps a curve's shape).
      double[] Normalised(NurbsCurve c) => c._knots.Select(k => (k - c._knots[0]) / (c._knots[c._knots.Length - 1] - c._knots[0])).ToArray();
      var knots = Normalised(first);
      if (sections.Any(s => s._order != first._order || s.PointCount != first.PointCount
        || Normalised(s).Zip(knots, (a, b) => Math.Abs(a - b)).Any(d => d > RhinoMath.SqrtEpsilon)
        || Enumerable.Range(0, first.PointCount).Any(i => Math.Abs(s.Weight(i) - first.Weight(i)) > RhinoMath.SqrtEpsilon)))
        return null;

      int count = sections.Count;
      int degree = loftType == LoftType.Straight ? 1 : Math.Min(3, count - 1);
      NurbsCurve Across(List<Point3d> points)
      {
        if (degree == 1)
          return new PolylineCurve(points).ToNurbsCurve();
        if (loftType != LoftType.Loose)
          return NurbsCurve.Interpolate(points, degree, CurveKnotStyle.Uniform);
        var column = new NurbsCurve(degree, count);
        for (int j = 0; j < count; j++)
          column.Points.SetPoint(j, points[j]);
        return column;
      }
      var columns = Enumerable.Range(0, first.PointCount).Select(i => Across(sections.Select(s => s.Location(i)).ToList())).ToList();
      if (columns.Any(c => c == null))
        return null;

      var surface = new NurbsSurface(first._order, degree + 1, first.PointCount, columns[0].PointCount);
      surface._knotsU = (double[])first._knots.Clone();
      surface._knotsV = (double[])columns[0]._knots.Clone();
      for (int i = 0; i < first.PointCount; i++)
        for (int j = 0; j < columns[i].PointCount; j++)
          surface.SetCV(i, j, columns[i].Location(j), first.Weight(i));
      return surface;
    }
  }
}
