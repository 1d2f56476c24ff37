// Stand-in for the host SDK: Rhino.Geometry.AreaMassProperties, area and area centroid. Real: meshes
// exactly (triangle quadrature), surfaces and untrimmed brep faces by Gauss quadrature over their
// domains, planar trimmed faces and closed planar curves through a triangulation of their outlines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class AreaMassProperties
  {
    /// <summary>A quadrature point of a surface integral: position, unit normal and area weight.</summary>
    internal struct Sample
    {
      public Point3d P;
      public Vector3d N;
      public double W;
    }

    AreaMassProperties(List<Sample> samples)
    {
      Area = samples.Sum(s => s.W);
      var c = Vector3d.Zero;
      foreach (var s in samples) c += s.W * new Vector3d(s.P);
      if (Area != 0) c /= Area;
      Centroid = new Point3d(c.X, c.Y, c.Z);
    }

    /// <summary>
    /// Only the area and the centroid are given here. The RhinoCommon class also reports the error
    /// bounds of these values and the first, second and product moments.
    /// </summary>
    public double Area { get; }
    public Point3d Centroid { get; }

    static AreaMassProperties From(List<Sample> samples) => samples == null || samples.Count == 0 ? null : new AreaMassProperties(samples);

    public static AreaMassProperties Compute(Curve closedPlanarCurve) => From(CurveSamples(closedPlanarCurve));
    public static AreaMassProperties Compute(Surface surface) => From(SurfaceSamples(surface, 4));
    public static AreaMassProperties Compute(Brep brep) => From(BrepSamples(brep, 4));
    public static AreaMassProperties Compute(Mesh mesh) => From(MeshSamples(mesh));
    /// <summary>
    /// The four flags are ignored here, and the area and the centroid are always computed. In
    /// RhinoCommon, the flags choose which of the area and the first, second and product moments
    /// get computed.
    /// </summary>
    public static AreaMassProperties Compute(Surface surface, bool area, bool firstMoments, bool secondMoments, bool productMoments) => Compute(surface);
    public static AreaMassProperties Compute(Brep brep, bool area, bool firstMoments, bool secondMoments, bool productMoments) => Compute(brep);
    public static AreaMassProperties Compute(Mesh mesh, bool area, bool firstMoments, bool secondMoments, bool productMoments) => Compute(mesh);

    #region quadrature
    // Dunavant's 7-point rule, exact for polynomials of degree 5 on a triangle: (weight, barycentrics).
    static readonly (double w, double a, double b, double c)[] TriangleRule =
    {
      (0.225, 1.0 / 3, 1.0 / 3, 1.0 / 3),
      (0.132394152788506, 0.059715871789770, 0.470142064105115, 0.470142064105115),
      (0.132394152788506, 0.470142064105115, 0.059715871789770, 0.470142064105115),
      (0.132394152788506, 0.470142064105115, 0.470142064105115, 0.059715871789770),
      (0.125939180544827, 0.797426985353087, 0.101286507323456, 0.101286507323456),
      (0.125939180544827, 0.101286507323456, 0.797426985353087, 0.101286507323456),
      (0.125939180544827, 0.101286507323456, 0.101286507323456, 0.797426985353087),
    };

    /// <summary>Samples of a flat triangle; the normal follows the winding unless one is given.</summary>
    static void Triangle(List<Sample> list, Point3d a, Point3d b, Point3d c, Vector3d normal, double sign)
    {
      var cross = Vector3d.CrossProduct(b - a, c - a);
      var area = 0.5 * cross.Length;
      if (area <= 0) return;
      var n = normal.IsValid ? normal : cross / cross.Length;
      foreach (var r in TriangleRule)
      {
        var p = new Point3d(r.a * a.X + r.b * b.X + r.c * c.X, r.a * a.Y + r.b * b.Y + r.c * c.Y, r.a * a.Z + r.b * b.Z + r.c * c.Z);
        list.Add(new Sample { P = p, N = n, W = sign * r.w * area });
      }
    }

    internal static List<Sample> MeshSamples(Mesh mesh)
    {
      if (mesh == null || mesh._f.Count == 0) return null;
      var list = new List<Sample>();
      foreach (var f in mesh._f)
      {
        Triangle(list, mesh._v[f.A], mesh._v[f.B], mesh._v[f.C], Vector3d.Unset, 1);
        if (f.IsQuad) Triangle(list, mesh._v[f.A], mesh._v[f.C], mesh._v[f.D], Vector3d.Unset, 1);
      }
      return list;
    }

    static readonly double[] GaussX = { -Math.Sqrt(0.6), 0, Math.Sqrt(0.6) };
    static readonly double[] GaussW = { 5.0 / 9, 8.0 / 9, 5.0 / 9 };

    /// <summary>Three-point Gauss rule on a grid of cells (density cells per span and direction).</summary>
    internal static List<Sample> SurfaceSamples(Surface surface, int density)
    {
      if (surface == null) return null;
      var list = new List<Sample>();
      AddSurface(list, surface, density);
      return list;
    }

    static IEnumerable<(double mid, double half)> Cells(double[] spans, int density)
    {
      for (int i = 0; i + 1 < spans.Length; i++)
        for (int k = 0; k < density; k++)
        {
          double t0 = spans[i] + (spans[i + 1] - spans[i]) * k / density, t1 = spans[i] + (spans[i + 1] - spans[i]) * (k + 1) / density;
          yield return (0.5 * (t0 + t1), 0.5 * (t1 - t0));
        }
    }

    static void AddSurface(List<Sample> list, Surface surface, int density)
    {
      var uCells = Cells(surface.SpanParameters(0), density).ToList();
      var vCells = Cells(surface.SpanParameters(1), density).ToList();
      foreach (var (um, uh) in uCells)
        foreach (var (vm, vh) in vCells)
          for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
              surface.Evaluate(um + uh * GaussX[i], vm + vh * GaussX[j], out var p, out var du, out var dv);
              var cross = Vector3d.CrossProduct(du, dv);
              var len = cross.Length;
              if (len <= 0) continue;
              list.Add(new Sample { P = p, N = cross / len, W = GaussW[i] * GaussW[j] * uh * vh * len });
            }
    }

    /// <summary>Planar region inside a closed outline: a triangulation of the sampled outline.</summary>
    static bool AddPlanarRegion(List<Sample> list, IEnumerable<Curve> outline, Vector3d normal, double sign)
    {
      var pts = new List<Point3d>();
      foreach (var c in outline)
      {
        // polylines by their vertices; other curves by up to about 256 samples
        var s = c.TryGetPolyline(out var polyline) ? polyline.ToList() : c.SamplePoints(Math.Max(8, 256 / Math.Max(1, c.SpanParameters().Length - 1)));
        if (pts.Count > 0 && s.Count > 0 && pts[pts.Count - 1].DistanceTo(s[0]) <= 1e-12) s.RemoveAt(0);
        pts.AddRange(s);
      }
      // repeated and collinear points add nothing to the region and would stall the ear clipping
      if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-12) pts.RemoveAt(pts.Count - 1);
      for (int i = 0; i < pts.Count && pts.Count >= 3;)
      {
        Point3d a = pts[(i + pts.Count - 1) % pts.Count], b = pts[i], c = pts[(i + 1) % pts.Count];
        var cross = Vector3d.CrossProduct(b - a, c - b).Length;
        if (a.DistanceTo(b) <= 1e-12 || cross <= 1e-12 * (b - a).Length * (c - b).Length) { pts.RemoveAt(i); i = Math.Max(0, i - 1); }
        else i++;
      }
      if (pts.Count < 3) return false;
      pts.Add(pts[0]);
      var m = Mesh.CreateFromClosedPolyline(new Polyline(pts));
      if (m == null) return false;
      foreach (var f in m._f) Triangle(list, m._v[f.A], m._v[f.B], m._v[f.C], normal, sign);
      return true;
    }

    internal static List<Sample> CurveSamples(Curve curve)
    {
      if (curve == null || !curve.IsClosed || !curve.TryGetPlane(out var plane, 1e-6)) return null;
      var list = new List<Sample>();
      return AddPlanarRegion(list, new[] { curve }, plane.ZAxis, 1) ? list : null;
    }

    internal static List<Sample> BrepSamples(Brep brep, int density)
    {
      if (brep == null || brep._faces.Count == 0) return null;
      var list = new List<Sample>();
      for (int i = 0; i < brep._faces.Count; i++)
      {
        var face = brep._faces[i];
        var recipe = brep._recipes[i];
        if (recipe.Outer == null) { AddSurface(list, face, density); continue; }
        var d0 = face.Domain(0); var d1 = face.Domain(1);
        var n = face.NormalAt(d0.Mid, d1.Mid);
        AddPlanarRegion(list, recipe.Outer, n, 1);
        foreach (var hole in recipe.Inner) AddPlanarRegion(list, hole, n, -1);
      }
      return list;
    }
    #endregion
  }
}
