// Stand-in for the host SDK: Rhino.Geometry.Surface, the base of every surface. Evaluation, normals,
// frames, iso-curves, closest point (sampled), planarity and extrusions are plain math on the subclasses'
// data; curvature uses second derivatives by central differences of the first; rebuilding interpolates
// an even grid of samples. Kernel algorithms (rebuilding in one direction, fitting, offsets, shortest
// paths, curves on surfaces) are a plain stand-in that returns null or false.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public abstract class Surface : GeometryBase
  {
    protected Surface() { }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Surface;
    public override bool HasBrepForm => true;

    #region evaluation (subclasses)
    /// <summary>Point and first partial derivatives at (u, v).</summary>
    internal abstract void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv);
    internal abstract Interval GetDomain(int direction);
    internal abstract void SetDomainInternal(int direction, Interval domain);
    internal abstract double[] SpanParameters(int direction);
    public abstract int Degree(int direction);
    #endregion

    public Interval Domain(int direction) => GetDomain(direction);
    public bool SetDomain(int direction, Interval domain)
    {
      if (!domain.IsValid || domain.Length <= 0) return false;
      SetDomainInternal(direction, domain);
      return true;
    }

    public int SpanCount(int direction) => SpanParameters(direction).Length - 1;
    public double[] GetSpanVector(int direction) => SpanParameters(direction);

    public override bool IsValid => !Disposed && GetDomain(0).Length > 0 && GetDomain(1).Length > 0;

    public Point3d PointAt(double u, double v)
    {
      Evaluate(u, v, out var p, out _, out _);
      return p;
    }

    public Vector3d NormalAt(double u, double v)
    {
      Evaluate(u, v, out _, out var du, out var dv);
      var n = Vector3d.CrossProduct(du, dv);
      if (n.IsTiny(1e-14))
      {
        // singular point: use a nearby normal
        var d0 = GetDomain(0); var d1 = GetDomain(1);
        var uu = u + (u < d0.Mid ? 1 : -1) * 1e-6 * d0.Length;
        var vv = v + (v < d1.Mid ? 1 : -1) * 1e-6 * d1.Length;
        Evaluate(uu, vv, out _, out du, out dv);
        n = Vector3d.CrossProduct(du, dv);
      }
      n.Unitize();
      return n;
    }

    public bool FrameAt(double u, double v, out Plane frame)
    {
      Evaluate(u, v, out var p, out var du, out var dv);
      var n = NormalAt(u, v);
      if (du.IsTiny(1e-14)) du = Vector3d.CrossProduct(dv, n);
      frame = new Plane(p, du, Vector3d.CrossProduct(n, du));
      return frame.IsValid;
    }

    /// <summary>
    /// A numberDerivatives above 2 still gives five vectors here (du, dv, duu, duv, dvv).
    /// RhinoCommon returns every partial derivative up to the requested order, for example nine
    /// vectors for order 3.
    /// </summary>
    public bool Evaluate(double u, double v, int numberDerivatives, out Point3d point, out Vector3d[] derivatives)
    {
      Evaluate(u, v, out point, out var du, out var dv);
      derivatives = numberDerivatives <= 0 ? new Vector3d[0] : new[] { du, dv };
      if (numberDerivatives >= 2)
      {
        // second derivatives by central differences of the first
        var hu = 1e-5 * GetDomain(0).Length; var hv = 1e-5 * GetDomain(1).Length;
        Evaluate(u + hu, v, out _, out var duP, out var dvP);
        Evaluate(u - hu, v, out _, out var duM, out _);
        Evaluate(u, v + hv, out _, out _, out var dvQ);
        Evaluate(u, v - hv, out _, out _, out var dvR);
        derivatives = new[] { du, dv, (duP - duM) / (2 * hu), (dvP - dv) / hu, (dvQ - dvR) / (2 * hv) };
      }
      return true;
    }

    /// <summary>Principal curvatures and directions from the two fundamental forms.</summary>
    public SurfaceCurvature CurvatureAt(double u, double v)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      Evaluate(u, v, out var p, out var su, out var sv);
      var n = Vector3d.CrossProduct(su, sv);
      if (!n.Unitize()) return null;
      double hu = 1e-5 * du.Length, hv = 1e-5 * dv.Length;
      double u0 = Math.Max(du.Min, u - hu), u1 = Math.Min(du.Max, u + hu), v0 = Math.Max(dv.Min, v - hv), v1 = Math.Min(dv.Max, v + hv);
      Evaluate(u0, v, out _, out var suA, out _); Evaluate(u1, v, out _, out var suB, out _);
      Evaluate(u, v0, out _, out var suC, out var svC); Evaluate(u, v1, out _, out var suD, out var svD);
      var suu = (suB - suA) / (u1 - u0); var suv = (suD - suC) / (v1 - v0); var svv = (svD - svC) / (v1 - v0);
      double e = su * su, f = su * sv, g = sv * sv, l = suu * n, m = suv * n, nn = svv * n;
      var det = e * g - f * f;
      if (det <= 0) return null;
      var gauss = (l * nn - m * m) / det;
      var mean = (e * nn + g * l - 2 * f * m) / (2 * det);
      var root = Math.Sqrt(Math.Max(0, mean * mean - gauss));
      double k1 = mean + root, k2 = mean - root;
      // principal direction of k1: (L - k1 E) a + (M - k1 F) b = 0 in the (su, sv) basis
      double a = m - k1 * f, b = k1 * e - l;
      if (Math.Abs(a) + Math.Abs(b) < 1e-14) { a = nn - k1 * g; b = k1 * f - m; }
      var d1 = a * su + b * sv;
      if (!d1.Unitize()) { d1 = su; d1.Unitize(); }
      var d2 = Vector3d.CrossProduct(n, d1);
      return SurfaceCurvature.Create(k1, k2, new Point2d(u, v), new Plane(p, d1, d2));
    }

    public bool ClosestPoint(Point3d testPoint, out double u, out double v)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      const int n = 24;
      double best = double.MaxValue;
      u = du.T0; v = dv.T0;
      for (int i = 0; i <= n; i++)
        for (int j = 0; j <= n; j++)
        {
          var uu = du.ParameterAt((double)i / n); var vv = dv.ParameterAt((double)j / n);
          var d = PointAt(uu, vv).DistanceToSquared(testPoint);
          if (d < best) { best = d; u = uu; v = vv; }
        }
      // Newton steps on the distance, kept inside the domain
      for (int k = 0; k < 50; k++)
      {
        Evaluate(u, v, out var p, out var su, out var sv);
        var r = p - testPoint;
        double a = su * su, b = su * sv, c = sv * sv, e = r * su, f = r * sv;
        var det = a * c - b * b;
        if (Math.Abs(det) < 1e-30) break;
        var stepU = (c * e - b * f) / det; var stepV = (a * f - b * e) / det;
        var nu = Math.Max(du.Min, Math.Min(du.Max, u - stepU));
        var nv = Math.Max(dv.Min, Math.Min(dv.Max, v - stepV));
        if (PointAt(nu, nv).DistanceToSquared(testPoint) > r * r) break;
        if (Math.Abs(nu - u) < 1e-15 * Math.Max(1, du.Length) && Math.Abs(nv - v) < 1e-15 * Math.Max(1, dv.Length)) { u = nu; v = nv; break; }
        u = nu; v = nv;
      }
      return true;
    }

    public bool GetSurfaceSize(out double width, out double height)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      width = 0; height = 0;
      for (int k = 0; k <= 4; k++)
      {
        width = Math.Max(width, IsoCurve(0, dv.ParameterAt(k / 4.0))?.GetLength() ?? 0);
        height = Math.Max(height, IsoCurve(1, du.ParameterAt(k / 4.0))?.GetLength() ?? 0);
      }
      return width > 0 || height > 0;
    }

    /// <summary>
    /// Iso-curve: direction 0 gives the curve along u at v = constantParameter, direction 1 the curve along v.
    /// </summary>
    public virtual Curve IsoCurve(int direction, double constantParameter)
    {
      return ToNurbsSurface()?.IsoCurve(direction, constantParameter);
    }

    /// <summary>The iso-curve along a side of the domain (West: u = u0, South: v = v0, East: u = u1, North: v = v1).</summary>
    public Curve IsoCurve(IsoStatus side)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      switch (side)
      {
        case IsoStatus.West: return IsoCurve(1, du.T0);
        case IsoStatus.South: return IsoCurve(0, dv.T0);
        case IsoStatus.East: return IsoCurve(1, du.T1);
        case IsoStatus.North: return IsoCurve(0, dv.T1);
        default: return null;
      }
    }

    public virtual bool IsClosed(int direction)
    {
      var d = GetDomain(direction); var o = GetDomain(1 - direction);
      for (int k = 0; k <= 4; k++)
      {
        var c = o.ParameterAt(k / 4.0);
        var a = direction == 0 ? PointAt(d.T0, c) : PointAt(c, d.T0);
        var b = direction == 0 ? PointAt(d.T1, c) : PointAt(c, d.T1);
        if (a.DistanceTo(b) > 1e-9) return false;
      }
      return true;
    }

    /// <summary>
    /// This stub always returns false unless a subclass overrides it. RhinoCommon reports true for
    /// surfaces that are periodic in that direction.
    /// </summary>
    public virtual bool IsPeriodic(int direction) => false;

    public bool IsSingular(int side)
    {
      // side: 0 south (v = v0), 1 east (u = u1), 2 north (v = v1), 3 west (u = u0)
      var du = GetDomain(0); var dv = GetDomain(1);
      Func<double, Point3d> f = side switch
      {
        0 => s => PointAt(du.ParameterAt(s), dv.T0),
        1 => s => PointAt(du.T1, dv.ParameterAt(s)),
        2 => s => PointAt(du.ParameterAt(s), dv.T1),
        _ => s => PointAt(du.T0, dv.ParameterAt(s)),
      };
      var p0 = f(0);
      return Enumerable.Range(1, 4).All(k => f(k / 4.0).DistanceTo(p0) <= 1e-9);
    }

    /// <summary>
    /// This stub needs the surface closed in both directions, so a sphere-like surface closed in
    /// one direction with singular poles is not solid here. RhinoCommon also counts that case as
    /// solid.
    /// </summary>
    public bool IsSolid => IsClosed(0) && IsClosed(1);

    internal List<Point3d> SampleGrid(int n)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      var list = new List<Point3d>();
      for (int i = 0; i <= n; i++)
        for (int j = 0; j <= n; j++)
          list.Add(PointAt(du.ParameterAt((double)i / n), dv.ParameterAt((double)j / n)));
      return list;
    }

    public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);

    public virtual bool TryGetPlane(out Plane plane, double tolerance)
    {
      var pts = SampleGrid(8);
      var du = GetDomain(0); var dv = GetDomain(1);
      if (!FrameAt(du.Mid, dv.Mid, out plane)) return false;
      var pl = plane;
      var c = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
      plane.Origin = c;
      var test = plane;
      return pts.All(p => Math.Abs(test.DistanceTo(p)) <= Math.Max(tolerance, 1e-9));
    }

    public bool IsSphere() => TryGetSphere(out _);
    public bool IsSphere(double tolerance) => TryGetSphere(out _, tolerance);
    public bool IsCylinder() => TryGetCylinder(out _);
    public bool IsCylinder(double tolerance) => TryGetCylinder(out _, tolerance);
    public bool IsCone() => TryGetCone(out _);
    public bool IsCone(double tolerance) => TryGetCone(out _, tolerance);
    public bool IsTorus() => TryGetTorus(out _);
    public bool IsTorus(double tolerance) => TryGetTorus(out _, tolerance);

    public bool TryGetSphere(out Sphere sphere) => TryGetSphere(out sphere, RhinoMath.ZeroTolerance);
    /// <summary>
    /// Sphere, cylinder, cone and torus detection always fails in this stub unless a subclass
    /// overrides it. RhinoCommon recognizes these shapes within the tolerance.
    /// </summary>
    public virtual bool TryGetSphere(out Sphere sphere, double tolerance) { sphere = Sphere.Unset; return false; }
    public bool TryGetCylinder(out Cylinder cylinder) => TryGetCylinder(out cylinder, RhinoMath.ZeroTolerance);
    public virtual bool TryGetCylinder(out Cylinder cylinder, double tolerance) { cylinder = Cylinder.Unset; return false; }
    public bool TryGetCone(out Cone cone) => TryGetCone(out cone, RhinoMath.ZeroTolerance);
    public virtual bool TryGetCone(out Cone cone, double tolerance) { cone = Cone.Unset; return false; }
    public bool TryGetTorus(out Torus torus) => TryGetTorus(out torus, RhinoMath.ZeroTolerance);
    public virtual bool TryGetTorus(out Torus torus, double tolerance) { torus = Torus.Unset; return false; }

    /// <summary>
    /// The box encloses only sampled points, 33 by 33 when accurate and 13 by 13 otherwise, so a
    /// bulge between samples can fall outside it. RhinoCommon's box encloses the whole surface.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(SampleGrid(accurate ? 32 : 12));

    public abstract NurbsSurface ToNurbsSurface();

    /// <summary>JSON of the NURBS form: orders, point counts, knots and homogeneous control points.</summary>
    internal override string JsonData()
    {
      var n = ToNurbsSurface();
      return n == null ? null : $"{{\"type\":\"{GetType().Name}\",\"order\":[{n._orderU},{n._orderV}],\"count\":[{n._countU},{n._countV}]," +
        $"\"knotsU\":{JsonNumbers(n._knotsU)},\"knotsV\":{JsonNumbers(n._knotsV)},\"points\":{JsonNumbers(n._cv)}}}";
    }
    /// <summary>
    /// The tolerance is ignored and accuracy is always 0, even when a surface is returned. In
    /// RhinoCommon, 0 means the conversion failed and 1 or 2 mean success.
    /// </summary>
    public NurbsSurface ToNurbsSurface(double tolerance, out int accuracy)
    {
      accuracy = 0;
      return ToNurbsSurface();
    }

    public Brep ToBrep() => Brep.CreateFromSurface(this);

    public virtual Surface Reverse(int direction) => ToNurbsSurface()?.Reverse(direction);
    /// <summary>
    /// When inPlace is true this stub returns null and leaves the surface unchanged. RhinoCommon
    /// reverses this surface itself and returns it.
    /// </summary>
    public Surface Reverse(int direction, bool inPlace) => inPlace ? null : Reverse(direction);
    public virtual Surface Transpose() => ToNurbsSurface()?.Transpose();
    /// <summary>
    /// When inPlace is true this stub returns null and leaves the surface unchanged. RhinoCommon
    /// transposes this surface itself and returns it.
    /// </summary>
    public Surface Transpose(bool inPlace) => inPlace ? null : Transpose();

    public virtual Surface Trim(Interval u, Interval v) => ToNurbsSurface()?.Trim(u, v);

    public Surface[] Split(int direction, double parameter)
    {
      var du = GetDomain(0); var dv = GetDomain(1);
      var d = direction == 0 ? du : dv;
      if (parameter <= d.Min || parameter >= d.Max) return null;
      var a = direction == 0 ? Trim(new Interval(du.Min, parameter), dv) : Trim(du, new Interval(dv.Min, parameter));
      var b = direction == 0 ? Trim(new Interval(parameter, du.Max), dv) : Trim(du, new Interval(parameter, dv.Max));
      return a == null || b == null ? null : new[] { a, b };
    }

    /// <summary>The curve swept along a straight vector.</summary>
    public static Surface CreateExtrusion(Curve profile, Vector3d direction)
    {
      var nc = profile?.ToNurbsCurve();
      if (nc == null || direction.IsTiny(1e-14)) return null;
      var line = NurbsCurve.Create(false, 1, new[] { Point3d.Origin, Point3d.Origin + direction });
      return NurbsSurface.FromCurves(nc, line, (p, q) => p + new Vector3d(q));
    }

    /// <summary>Cone-like surface from a profile curve to an apex point.</summary>
    public static Surface CreateExtrusionToPoint(Curve profile, Point3d apexPoint)
    {
      var nc = profile?.ToNurbsCurve();
      if (nc == null) return null;
      var line = NurbsCurve.Create(false, 1, new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) });
      return NurbsSurface.FromCurves(nc, line, (p, q) => p + q.X * (apexPoint - p));
    }

    /// <summary>
    /// Interpolates a grid of the point counts sampled evenly over the domain: exact for a plane (and any
    /// surface linear in its parameters), close for other shapes; the domain is kept.
    /// </summary>
    public NurbsSurface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
    {
      if (uPointCount < 2 || vPointCount < 2) return null;
      Interval u = Domain(0), v = Domain(1);
      var grid = new List<Point3d>(uPointCount * vPointCount);
      for (int i = 0; i < uPointCount; i++)
        for (int j = 0; j < vPointCount; j++)
          grid.Add(PointAt(u.ParameterAt((double)i / (uPointCount - 1)), v.ParameterAt((double)j / (vPointCount - 1))));
      var rebuilt = NurbsSurface.CreateThroughPoints(grid, uPointCount, vPointCount, uDegree, vDegree, false, false);
      rebuilt?.SetDomainInternal(0, u);
      rebuilt?.SetDomainInternal(1, v);
      return rebuilt;
    }

    #region kernel stand-ins (null or false)
    public NurbsSurface RebuildOneDirection(int direction, int pointCount, LoftType loftType, double refitTolerance) => null;
    public Surface Fit(int uDegree, int vDegree, double fitTolerance) => null;
    public Surface Offset(double distance, double tolerance) => null;
    public Curve ShortPath(Point2d start, Point2d end, double tolerance) => null;
    public Curve InterpolatedCurveOnSurfaceUV(IEnumerable<Point2d> points, double tolerance) => null;
    #endregion
  }
}
