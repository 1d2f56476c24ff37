/*
 * Immutable triangle of three corners whose circumcircle is computed once at construction and
 * reused wherever the triangle's plane or normal is needed. Derived lines such as sides, medians,
 * altitudes, angle bisectors and perpendicular bisectors are built on demand. Bisectors and
 * perpendiculars are cut against the opposite sides by the private Shoot helpers, and the special
 * centres come from averaging pairwise crossings of three such lines. Shape tests compare lengths
 * or angles within tolerances. Conversions produce a polyline, a subdivided mesh, an offset
 * triangle or a rounded outline, the last built from Offset and the inradius.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry.Intersect;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using MathNet.Numerics;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  [IoId("00000000-477c-4231-b679-ad5443c33551")]
  public readonly struct Triangle : IStorable
  {
    /// <summary>
    /// Unset corners make IsValid false; Offset returns this value when an inward offset would
    /// collapse the triangle.
    /// </summary>
    public static Triangle Unset => new Triangle(Point3d.Unset, Point3d.Unset, Point3d.Unset);

    public Triangle(Point3d a, Point3d b, Point3d c)
    {
      A = a;
      B = b;
      C = c;

      CircumCircle = new Circle(a, b, c);
    }
    /// <summary>
    /// Lets callers that already hold the circumcircle skip computing it again.
    /// </summary>
    internal Triangle(Point3d a, Point3d b, Point3d c, Circle circumCircle)
    {
      A = a;
      B = b;
      C = c;

      CircumCircle = circumCircle;
    }
    public Triangle(IReader reader)
    {
      A = reader.Point3d("A");
      B = reader.Point3d("B");
      C = reader.Point3d("C");

      // When the stream has no CircumCircle item, the circle is rebuilt from the three corners.
      if (reader.HasItem("CircumCircle"))
        CircumCircle = reader.Circle("CircumCircle");
      else
        CircumCircle = new Circle(A, B, C);
    }

    public void Store(IWriter writer)
    {
      writer.Point3d("A", A);
      writer.Point3d("B", B);
      writer.Point3d("C", C);

      writer.Circle("CircumCircle", CircumCircle);
    }

    public Point3d     A            { get; }
    public Point3d     B            { get; }
    public Point3d     C            { get; }
    public Circle      CircumCircle { get; }
    public BoundingBox BoundingBox  => BoundingBox.Union(new BoundingBox(A, B), C);

    /// <summary>
    /// VectorAngle gives the unsigned angle between the two sides leaving the corner, in the range
    /// 0 to π.
    /// </summary>
    public Angle AngleA => Angle.FromRadians(Vector3d.VectorAngle(B - A, C - A));
    public Angle AngleB => Angle.FromRadians(Vector3d.VectorAngle(A - B, C - B));
    public Angle AngleC => Angle.FromRadians(Vector3d.VectorAngle(A - C, B - C));

    public Line AB => new Line(A, B);
    public Line BC => new Line(B, C);
    public Line CA => new Line(C, A);

    public Line MedianA => new Line(A, 0.5 * B + 0.5 * C);
    public Line MedianB => new Line(B, 0.5 * A + 0.5 * C);
    public Line MedianC => new Line(C, 0.5 * A + 0.5 * B);

    /// <summary>
    /// ClosestPoint with false projects onto the infinite line through the opposite side, so for an
    /// obtuse triangle the foot can fall outside that side.
    /// </summary>
    public Line AltitudeA => new Line(A, BC.ClosestPoint(A, false));
    public Line AltitudeB => new Line(B, CA.ClosestPoint(B, false));
    public Line AltitudeC => new Line(C, AB.ClosestPoint(C, false));

    public Line BisectorA
    {
      get
      {
        var ab = B - A;
        ab.Unitize();
        var ac = C - A;
        ac.Unitize();

        // Line(point, vector) spans from A along the sum of two half unit vectors, which points
        // along the internal angle bisector; Shoot then moves its end onto BC.
        var line = new Line(A, 0.5 * ab + 0.5 * ac);

        return Shoot(line, BC);
      }
    }
    public Line BisectorB
    {
      get
      {
        var ba = A - B;
        ba.Unitize();
        var bc = C - B;
        bc.Unitize();

        var line = new Line(B, 0.5 * ba + 0.5 * bc);

        return Shoot(line, CA);
      }
    }
    public Line BisectorC
    {
      get
      {
        var ca = A - C;
        ca.Unitize();
        var cb = B - C;
        cb.Unitize();

        var line = new Line(C, 0.5 * ca + 0.5 * cb);

        return Shoot(line, AB);
      }
    }

    public Line PerpendicularAB
    {
      get
      {
        var dir = B - A;
        // A quarter turn about the circumcircle normal gives an in-plane direction perpendicular
        // to the side, so the line from the midpoint is the perpendicular bisector.
        dir.Rotate(Math.PI / 2.0, CircumCircle.Normal);

        var line = new Line(0.5 * A + 0.5 * B, dir);

        return Shoot(line, BC, CA);
      }
    }
    public Line PerpendicularBC
    {
      get
      {
        var dir = C - B;
        dir.Rotate(Math.PI / 2.0, CircumCircle.Normal);

        var line = new Line(0.5 * B + 0.5 * C, dir);

        return Shoot(line, AB, CA);
      }
    }
    public Line PerpendicularCA
    {
      get
      {
        var dir = A - C;
        dir.Rotate(Math.PI / 2.0, CircumCircle.Normal);

        var line = new Line(0.5 * C + 0.5 * A, dir);

        return Shoot(line, AB, BC);
      }
    }
    /// <summary>
    /// LineLine works on the infinite lines, and aʹ is a parameter along line, so PointAt(aʹ) moves
    /// the end to the crossing; for example, a span of length 0.9 that meets the limit at aʹ = 3
    /// ends three spans out. Parallel lines, or a crossing at the start point itself, leave the
    /// line unchanged.
    /// </summary>
    private static Line Shoot(Line line, Line limit)
    {
      if (Intersection.LineLine(line, limit, out double aʹ, out double bʹ))
      {
        if (Math.Abs(aʹ) > 1e-12)
          line.To = line.PointAt(aʹ);
      }

      return line;
    }
    /// <summary>
    /// Ends the line at whichever of the two crossings has the smaller parameter magnitude, in
    /// either direction, skipping a crossing at the start point; nothing changes unless both
    /// intersections succeed.
    /// </summary>
    private static Line Shoot(Line line, Line limitA, Line limitB)
    {
      if (Intersection.LineLine(line, limitA, out double aʹ, out double bʹ) &&
          Intersection.LineLine(line, limitB, out double cʹ, out bʹ))
      {
        if (Math.Abs(aʹ) <= Math.Abs(cʹ) && Math.Abs(aʹ) > 1e-12)
          line.To = line.PointAt(aʹ);
        else if (Math.Abs(cʹ) > 1e-12)
          line.To = line.PointAt(cʹ);
      }

      return line;
    }

    public bool IsValid =>
      A.IsValid && B.IsValid && C.IsValid;
    public bool IsDegenerate
    {
      get
      {
        if (A.Equals(B)) return true;
        if (B.Equals(C)) return true;
        if (C.Equals(A)) return true;
        // The segments are finite, so a collinear triple is caught by the check whose segment
        // holds the middle point: for A=(0,0,0), B=(1,0,0), C=(2,0,0) the first two distances are
        // 1 but CA to B is 0.
        if (AB.DistanceTo(C, true) < 1e-32) return true;
        if (BC.DistanceTo(A, true) < 1e-32) return true;
        if (CA.DistanceTo(B, true) < 1e-32) return true;

        return false;
      }
    }
    public bool IsEquilateral
    {
      get
      {
        double ab = AB.Length;
        double bc = BC.Length;
        double ca = CA.Length;

        // Sides count as equal when either the relative comparison or the absolute difference
        // agrees.
        if (Precision.CompareToNumbersBetween(ab, bc, 8) != 0 &&
            Math.Abs(ab - bc) > 1e-32) return false;
        if (Precision.CompareToNumbersBetween(ab, ca, 8) != 0 &&
            Math.Abs(ab - ca) > 1e-32) return false;
        if (Precision.CompareToNumbersBetween(bc, ca, 8) != 0 &&
            Math.Abs(bc - ca) > 1e-32) return false;

        return true;
      }
    }
    public bool IsIsosceles
    {
      get
      {
        double ab = AB.Length;
        double bc = BC.Length;
        double ca = CA.Length;

        // CompareToNumbersBetween returns 0 when the two lengths lie within 8 representable
        // doubles of each other; the absolute checks below catch differences between lengths too
        // small for that test.
        if (Precision.CompareToNumbersBetween(ab, bc, 8) == 0) return true;
        if (Precision.CompareToNumbersBetween(ab, ca, 8) == 0) return true;
        if (Precision.CompareToNumbersBetween(bc, ca, 8) == 0) return true;

        if (Math.Abs(ab - bc) < 1e-32) return true;
        if (Math.Abs(ab - ca) < 1e-32) return true;
        if (Math.Abs(bc - ca) < 1e-32) return true;

        return false;
      }
    }
    /// <summary>
    /// Being the plain negation, an equilateral triangle, which also passes IsIsosceles, is never
    /// scalene.
    /// </summary>
    public bool IsScalene => !IsIsosceles;
    public bool IsRight
    {
      get
      {
        if (Math.Abs(AngleA.Degrees - 90.0) < 0.001) return true;
        if (Math.Abs(AngleB.Degrees - 90.0) < 0.001) return true;
        if (Math.Abs(AngleC.Degrees - 90.0) < 0.001) return true;

        return false;
      }
    }
    /// <summary>
    /// IsAcute and IsObtuse compare with a strict 90 and no tolerance, so a right triangle reports
    /// acute, and a triangle can be IsRight as well as IsAcute or IsObtuse.
    /// </summary>
    public bool IsAcute
    {
      get
      {
        if (AngleA.Degrees > 90.0) return false;
        if (AngleB.Degrees > 90.0) return false;
        if (AngleC.Degrees > 90.0) return false;

        return true;
      }
    }
    public bool IsObtuse
    {
      get
      {
        if (AngleA.Degrees > 90.0) return true;
        if (AngleB.Degrees > 90.0) return true;
        if (AngleC.Degrees > 90.0) return true;

        return false;
      }
    }

    public double Perimeter =>
      A.DistanceTo(B) + B.DistanceTo(C) + C.DistanceTo(A);
    public double Area =>
      0.5 * Vector3d.CrossProduct(B - A, C - A).Length;
    public Point3d AreaCentre =>
      (A + B + C) / 3.0;
    public Point3d OrthoCentre =>
      TripleLineIntersect(AltitudeA, AltitudeB, AltitudeC);
    public Point3d InCentre =>
      TripleLineIntersect(BisectorA, BisectorB, BisectorC);
    public Point3d CircumCentre =>
      CircumCircle.Center;

    /// <summary>
    /// Each pair of lines that LineLine resolves adds both of its closest points, and count records
    /// how many were added, so nearly concurrent lines yield their mean crossing.
    /// </summary>
    private static Point3d TripleLineIntersect(Line i, Line j, Line k)
    {
      var point = Point3d.Origin;
      int count = 0;

      if (Intersection.LineLine(i, j, out double a0, out double b0))
      {
        point += i.PointAt(a0) + j.PointAt(b0);
        count += 2;
      }
      if (Intersection.LineLine(j, k, out double a1, out double b1))
      {
        point += j.PointAt(a1) + k.PointAt(b1);
        count += 2;
      }
      if (Intersection.LineLine(k, i, out double a2, out double b2))
      {
        point += k.PointAt(a2) + i.PointAt(b2);
        count += 2;
      }

      return point / count;
    }

    /// <summary>
    /// A new Triangle is built from the moved corners, so the circumcircle is recomputed rather
    /// than transformed.
    /// </summary>
    public Triangle Transform(Transform transform)
    {
      var a = A;
      var b = B;
      var c = C;

      a.Transform(transform);
      b.Transform(transform);
      c.Transform(transform);

      return new Triangle(a, b, c);
    }

    public Polyline ToPolyline()
    {
      return new Polyline(new[] { A, B, C, A });
    }

    /// <summary>
    /// Corners are laid out in rows stepping from A toward C, each row stepping toward B and one
    /// vertex shorter than the last, giving (d+1)(d+2)/2 vertices and d² faces. All vertices share
    /// one normal from the cross product of AB and AC, so it follows the A, B, C winding. offset
    /// starts at the mesh's existing vertex count so the new faces index the appended vertices.
    /// </summary>
    public void AppendToMesh(Mesh mesh,
                             int  density)
    {
      if (density <= 0)
        return;

      var vertices  = new List<Point3d>();
      var normals   = new List<Vector3f>();
      var faces     = new List<MeshFace>();

      var xDir  = (B - A) / density;
      var yDir  = (C - A) / density;
      var zDir  = Vector3d.CrossProduct(xDir, yDir).To3f();
      zDir.Unitize();

      for (int i = 0; i <= density; i++)
      for (int j = 0; j <= (density - i); j++)
      {
        var pt = A + i * yDir + j * xDir;
        vertices.Add(pt);
        normals.Add(zDir);
      }

      int offset = mesh.Vertices.Count;
      for (int j = 0; j < density; j++)
      {
        for (int i = 0; i < (density - j); i++)
        {
          // a is the vertex directly above offset in the next row, since row j holds density+1-j
          // vertices. For density 2, rows are 0-2, 3-4 and 5, giving faces (0,1,3), (1,2,4),
          // (1,4,3) and (3,4,5); the trailing offset += 1 then skips the row's last vertex to
          // reach the next row.
          int a = offset + (density + 1) - j;
          faces.Add(new MeshFace(offset, offset + 1, a));
          if (i > 0)
            faces.Add(new MeshFace(offset, a, a - 1));

          offset += 1;
        }
        offset += 1;
      }

      mesh.Vertices.AddVertices(vertices);
      mesh.Normals.AddRange(normals.ToArray());
      mesh.Faces.AddFaces(faces);
    }
    public Mesh ToMesh(int density)
    {
      if (density <= 0)
        return null;

      // With one subdivision the single face gets normals computed by the mesh instead of the
      // shared cross-product normal.
      if (density == 1)
      {
        var mesh = new Mesh()
        {
          Vertices = { A, B, C }
        };
        mesh.Faces.AddFace(0, 1, 2);
        mesh.Normals.ComputeNormals();
        return mesh;
      }
      else
      {
        var mesh = new Mesh();
        AppendToMesh(mesh, density);
        return mesh;
      }
    }

    public Triangle WithA(Point3d a)
    {
      return new Triangle(a, B, C);
    }
    public Triangle WithB(Point3d b)
    {
      return new Triangle(A, b, C);
    }
    public Triangle WithC(Point3d c)
    {
      return new Triangle(A, B, c);
    }

    public Point3d PointAtTrilinear(double u,
                                    double v,
                                    double w)
    {
      Maths.Maps.TrilinearToBarycentric(A, B, C, u, v, w, out double aʹ, out double bʹ, out double cʹ);
      return PointAtBarycentric(aʹ, bʹ, cʹ);
    }
    public Point3d PointAtBarycentric(double aʹ,
                                      double bʹ,
                                      double cʹ)
    {
      Maths.Normalise(1.0, ref aʹ, ref bʹ, ref cʹ);
      Maths.Maps.BarycentricToCartesian(aʹ, bʹ, cʹ, A, B, C, out Point3d point);
      return point;
    }

    public void ClosestBarycentricParameters(Point3d point,
                                             out double     aʹ,
                                             out double     bʹ,
                                             out double     cʹ)
    {
      Maths.Maps.CartesianToBarycentric(point, A, B, C, out aʹ, out bʹ, out cʹ);
    }

    /// <summary>
    /// The boundary parameter runs one unit per side along A to B to C and back to A, and t is
    /// wrapped into that range first; for example 1.25 lands a quarter of the way along BC. Whole
    /// values return the corner itself, and t %= 1 keeps the fraction within the side.
    /// </summary>
    public Point3d PointAlongBoundary(double t)
    {
      t = Maths.Wrap(t, 0, 3);

      if (t.Equals(0)) return A;
      if (t.Equals(1)) return B;
      if (t.Equals(2)) return C;

      if (t > 2)
      {
        t %= 1;
        return CA.PointAt(t);
      }

      if (t > 1)
      {
        t %= 1;
        return BC.PointAt(t);
      }

      return AB.PointAt(t);
    }
    /// <summary>
    /// Uses the same parameterization as PointAlongBoundary: each side's parameter is clipped to
    /// its segment, and a hit closer than 1e-64 returns at once. Otherwise the nearest side wins,
    /// with ties going to AB and then BC.
    /// </summary>
    public double ClosestParameterOnBoundary(Point3d point)
    {
      double ab = AB.ClosestParameter(point).Clip(0, 1);
      double bc = BC.ClosestParameter(point).Clip(0, 1);
      double ca = CA.ClosestParameter(point).Clip(0, 1);

      var abPoint = AB.PointAt(ab);
      double abDist = point.DistanceTo(abPoint);
      if (abDist < 1e-64) return ab;

      var bcPoint = BC.PointAt(bc);
      double bcDist = point.DistanceTo(bcPoint);
      if (bcDist < 1e-64) return 1 + bc;

      var caPoint = CA.PointAt(ca);
      double caDist = point.DistanceTo(caPoint);
      if (caDist < 1e-64) return 2 + ca;

      if (abDist <= bcDist && abDist <= caDist) return ab;
      if (bcDist <= caDist) return 1 + bc;
      return 2 + ca;
    }
    /// <summary>
    /// Uses the same early exit and tie order as ClosestParameterOnBoundary, but returns the point
    /// instead of a parameter.
    /// </summary>
    public Point3d ClosestPointOnBoundary(Point3d point)
    {
      var abPoint = AB.ClosestPoint(point, true);
      double abDist = point.DistanceTo(abPoint);
      if (abDist < 1e-64) return abPoint;

      var bcPoint = BC.ClosestPoint(point, true);
      double bcDist = point.DistanceTo(bcPoint);
      if (bcDist < 1e-64) return bcPoint;

      var caPoint = CA.ClosestPoint(point, true);
      double caDist = point.DistanceTo(caPoint);
      if (caDist < 1e-64) return caPoint;

      if (abDist <= bcDist && abDist <= caDist) return abPoint;
      if (bcDist <= caDist) return bcPoint;
      return caPoint;
    }

    /// <summary>
    /// u and v are affine weights along AB and AC from A, with no clamping: (1,0) gives B, (0,1)
    /// gives C, and non-negative values with u+v at most 1 stay inside.
    /// </summary>
    public Point3d PointOnInterior(double u,
                                   double v)
    {
      var uVec = B - A;
      var vVec = C - A;

      return A + u * uVec + v * vVec;
    }
    public bool ClosestParameterOnInterior(Point3d point,
                                           out double     u,
                                           out double     v)
    {
      // Invalid or degenerate triangles return false with both parameters zero. Otherwise the
      // point is taken relative to A, transformed by a change of basis built from AB, AC and the
      // circumcircle normal, and its X and Y are reported.
      if (!IsValid || IsDegenerate)
      {
        u = 0.0;
        v = 0.0;

        return false;
      }

      var uVec = B - A;
      var vVec = C - A;

      var basis = Rhino.Geometry.Transform.ChangeBasis(uVec, vVec, CircumCircle.Normal, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
      point = new Point3d(point.X - A.X, point.Y - A.Y, point.Z - A.Z);
      point.Transform(basis);

      u = point.X;
      v = point.Y;
      return true;
    }

    public Point3d ClosestPointOnInterior(Point3d point)
    {
      // Projecting onto the plane first is enough: every point in the plane sits at the same
      // distance along the normal from the input, so the nearest in-plane point is also nearest
      // overall. Non-negative barycentric weights mean the projection lies inside or on an edge.
      point = CircumCircle.Plane.ClosestPoint(point);
      Maths.Maps.CartesianToBarycentric(point, A, B, C, out double aʹ, out double bʹ, out double cʹ);

      if (aʹ >= 0.0 && bʹ >= 0.0 && cʹ >= 0.0)
        return point;

      return ClosestPointOnBoundary(point);
    }

    public Triangle Offset(double amount)
    {
      Vector3d u(Point3d p0, Point3d p1)
      {
        var v = p1 - p0;
        v.Unitize();
        return v;
      }
      Vector3d Bisector(Vector3d v0, Vector3d v1)
      {
        var v = v0 + v1;
        v.Unitize();
        return v;
      }

      // 2·Area/Perimeter is the inradius; for legs 3 and 4 with hypotenuse 5 it is 12/12 = 1, so
      // any inward offset of 1 or more returns Unset.
      if (amount < 0.0)
      {
        double inscribedCircle = 2.0 * Area / Perimeter;
        if (Math.Abs(amount) >= inscribedCircle)
          return Unset;
      }

      // u(B, A) points from B toward A, so the bisector of the two unit vectors points outward at
      // A; positive amounts grow the triangle and negative ones shrink it.
      var ab = u(B, A);
      var ac = u(C, A);
      var bis = Bisector(ab, ac);
      // Dividing by the sine of the half angle moves the corner far enough that both adjacent
      // sides shift by exactly amount; at a 60° corner the corner moves 2·amount.
      bis *= amount / Math.Sin(AngleA.Radians / 2.0);
      var pta = A + bis;

      var ba = u(A, B);
      var bc = u(C, B);
      bis = Bisector(ba, bc);
      bis *= amount / Math.Sin(AngleB.Radians / 2.0);
      var ptb = B + bis;

      var ca = u(A, C);
      var cb = u(B, C);
      bis = Bisector(ca, cb);
      bis *= amount / Math.Sin(AngleC.Radians / 2.0);
      var ptc = C + bis;

      return new Triangle(pta, ptb, ptc);
    }
    public Curve ToRounded(double radius)
    {
      // A radius of zero or less returns the sharp closed outline.
      if (radius <= 0.0)
        return new Polyline(new []{A, B, C, A}).ToPolylineCurve();

      double inscribedCircle = 2.0 * Area / Perimeter;
      radius = Math.Min(radius, inscribedCircle);
      // After the clamp this test is true exactly when the requested radius reached the inradius,
      // and the result is then the incircle in the triangle's plane.
      if (radius >= inscribedCircle)
        return new ArcCurve(new Circle(new Plane(InCentre, CircumCircle.Normal), inscribedCircle));

      var ins = Offset(-radius);
      // An Unset inset, whose corners are invalid, yields null.
      if (ins.IsValid is false)
        return null;

      var curve = new PolyCurve();

      // Joining segments are added only when the gap exceeds 1e-12, so arcs that already touch are
      // not linked by zero-length lines.
      void LineTo(Point3d p)
      {
        if (curve.PointAtEnd.DistanceTo(p) > 1e-12)
          curve.Append(new Line(curve.PointAtEnd, p));
      }

      //x0
      var pt = CA.ClosestPoint(ins.A, false);
      var tt = AB.ClosestPoint(ins.A, false);
      // The inset corner is the arc centre; its feet on the incoming and outgoing sides become the
      // arc's ends. The arc starts tangent to the incoming side's direction, which keeps it flush
      // with that side.
      var x0 = new Arc(pt, CA.UnitTangent, tt);
      curve.Append(x0);

      //x1 and fine tune the line connection between arc x0 and x1
      pt = AB.ClosestPoint(ins.B, false);
      tt = BC.ClosestPoint(ins.B, false);
      var x1 = new Arc(pt, AB.UnitTangent, tt);
      LineTo(x1.StartPoint);
      curve.Append(x1);

      //x2 and fine tune the line connection between arc x1 and x2
      pt = BC.ClosestPoint(ins.C, false);
      tt = CA.ClosestPoint(ins.C, false);
      var x2 = new Arc(pt, BC.UnitTangent, tt);
      LineTo(x2.StartPoint);
      curve.Append(x2);

      //fine tune the line connection between arc x2 and x0
      LineTo(curve.PointAtStart);

      return curve;
    }
  }
}
