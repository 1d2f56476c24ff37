/*
 * Treats a Rhino Box as a closed surface made of six faces. Each face is a parallelogram whose
 * four corners come from Corners, with (u,v) in [0,1] running along the edges c0→c1 and c0→c3.
 * Closest-point search tries every face and keeps the nearest one. Evaluation methods resolve a
 * SurfaceLocus to a face index and (u,v), then rebuild the point through Corners and FaceEvaluate,
 * so all of them depend on that one face numbering. Normals and tangent frames are taken from the
 * box plane axes by face index, and slicing intersects the plane with the box in the box's own
 * frame.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Assistants;

public sealed class BoxSurfaceAssistant : SurfaceAssistant<Box>
{
    public override BoundingBox BoundingBox(Box instance) => instance.BoundingBox;
    public override Brep ConvertToBrep(Box instance) => Brep.CreateFromBox(instance);
    public override bool IsClosed(Box instance) => true;
    /// <summary>
    /// A box counts as planar when its thinnest dimension is within tolerance.
    /// </summary>
    public override bool IsPlanar(Box instance, double tolerance)
    {
        IsPlanar(instance, out var _, out var deviation);
        return deviation <= tolerance;
    }

    public override void IsPlanar(Box instance, out Plane plane, out double deviation)
    {
        // Interval.Length is T1 minus T0, so a reversed interval gives a negative length; Math.Abs
        // turns it into a size.
        var dx = Math.Abs(instance.X.Length);
        var dy = Math.Abs(instance.Y.Length);
        var dz = Math.Abs(instance.Z.Length);
        // The fitted plane spans the two longer directions, and ties go to the earlier branch. For
        // example, dx=2, dy=5, dz=1 skips both tests and picks the XY axes, with a deviation of 1.
        if (dx <= dy && dx <= dz)
            plane = new Plane(instance.Center, instance.Plane.YAxis, instance.Plane.ZAxis);
        else if (dy <= dz)
            plane = new Plane(instance.Center, instance.Plane.XAxis, instance.Plane.ZAxis);
        else
            plane = new Plane(instance.Center, instance.Plane.XAxis, instance.Plane.YAxis);
        // The deviation is the full thinnest extent, not half of it.
        deviation = Maths.Min(dx, dy, dz);
    }

    public override SurfaceLocus FindClosestParameter(Box instance, Point3d point)
    {
        // Find closest point on any face
        FindClosestParameter(instance, point,
            out var face,
            out var u,
            out var v);
        return SurfaceLocus.FromIntrinsic(new Point2d(u, v), face);
    }

    /// <summary>
    /// Face stays -1 only if no distance is below infinity, for example when every distance is NaN.
    /// Because the comparison is strict, a point that is equally close to two faces goes to the
    /// lower face index.
    /// </summary>
    public static bool FindClosestParameter(Box instance, Point3d point, out int face, out double u, out double v)
    {
        face = -1;
        u = 0;
        v = 0;

        var winnerDistance = double.PositiveInfinity;

        for (var f = 0; f < 6; f++)
        {
            var (c0, c1, c2, c3) = Corners(instance, f);
            // Only c0, c1 and c3 are passed, since the face is built from c0 and its two adjacent
            // edges; c2 is not used.
            var closestPoint = FaceClosestPoint(c0, c1, c3, point, out var _u, out var _v);
            var dist = closestPoint.DistanceTo(point);
            if (dist < winnerDistance)
            {
                winnerDistance = dist;
                face = f;
                u = _u;
                v = _v;
            }
        }

        return face >= 0;
    }

    /// <summary>
    /// Projects p onto each edge on its own, which gives the true closest point only because box
    /// faces have perpendicular edges. For example, a=(0,0,0), b=(2,0,0), d=(0,3,0), p=(1,4,5)
    /// gives u=0.5, v=4/3 clipped to 1, and the point (1,3,0).
    /// </summary>
    static Point3d FaceClosestPoint(Point3d a, Point3d b, Point3d d, Point3d p, out double u, out double v)
    {
        var ab = a.DistanceTo(b);
        var ad = a.DistanceTo(d);
        const double epsilon = 1e-64;

        // A face whose edges have collapsed becomes a single point, or a segment parameterized
        // along its remaining edge, with the collapsed direction fixed at 0.5.
        if (Math.Abs(ab) < epsilon && Math.Abs(ad) < epsilon)
        {
            u = 0.5;
            v = 0.5;
            return a;
        }

        if (Math.Abs(ab) < epsilon)
        {
            var line = new Line(a, d);
            u = 0.5;
            v = line.ClosestParameter(p).Clip(0, 1);
            return line.PointAt(v);
        }

        if (Math.Abs(ad) < epsilon)
        {
            var line = new Line(a, b);
            u = line.ClosestParameter(p).Clip(0, 1);
            v = 0.5;
            return line.PointAt(u);
        }

        var w = p - a;
        u = (w * (b - a) / (ab * ab)).Clip(0, 1);
        v = (w * (d - a) / (ad * ad)).Clip(0, 1);
        

        return FaceEvaluate(a, b, d, u, v);
    }

    static Point3d FaceEvaluate(Point3d a, Point3d b, Point3d d, double u, double v)
    {
        return a + (u * (b - a)) + (v * (d - a));
    }

    /// <summary>
    /// Corners run around each face, so c1 and c3 are the neighbours of c0. In normalized box
    /// coordinates the faces are: 0 at z=0, 1 at y=0, 2 at x=1, 3 at y=1, 4 at x=0, and 5 at z=1.
    /// </summary>
    static (Point3d, Point3d, Point3d, Point3d) Corners(Box box, int face) => face switch
    {
        0 => (box.PointAt(0, 1, 0), box.PointAt(1, 1, 0), box.PointAt(1, 0, 0), box.PointAt(0, 0, 0)),
        1 => (box.PointAt(0, 0, 0), box.PointAt(1, 0, 0), box.PointAt(1, 0, 1), box.PointAt(0, 0, 1)),
        2 => (box.PointAt(1, 0, 0), box.PointAt(1, 1, 0), box.PointAt(1, 1, 1), box.PointAt(1, 0, 1)),
        3 => (box.PointAt(1, 1, 0), box.PointAt(0, 1, 0), box.PointAt(0, 1, 1), box.PointAt(1, 1, 1)),
        4 => (box.PointAt(0, 1, 0), box.PointAt(0, 0, 0), box.PointAt(0, 0, 1), box.PointAt(0, 1, 1)),
        5 => (box.PointAt(0, 0, 1), box.PointAt(1, 0, 1), box.PointAt(1, 1, 1), box.PointAt(0, 1, 1)),
        _ => throw new IndexOutOfRangeException("Box faces only go up to 5."),
    };

    public override Point3d EvaluatePosition(Box instance, SurfaceLocus locus)
    {
        if (locus.ResolveToParameter(instance, out var u, out var v, out var face))
        {
            var (c0, c1, c2, c3) = Corners(instance, face);
            return FaceEvaluate(c0, c1, c3, u, v);
        }
        return Point3d.Unset;
    }

    public override Vector3d EvaluateNormal(Box instance, SurfaceLocus locus)
    {
        if (locus.ResolveToParameter(instance, out var u, out var v, out var face))
        {
            // Each normal is the box axis for the face listed in Corners and points away from the
            // box.
            return face switch
            {
                0 => -instance.Plane.ZAxis,
                1 => -instance.Plane.YAxis,
                2 => instance.Plane.XAxis,
                3 => instance.Plane.YAxis,
                4 => -instance.Plane.XAxis,
                5 => instance.Plane.ZAxis,
                _ => Vector3d.Unset,
            };
        }
        return Vector3d.Unset;
    }

    public override Plane EvaluateTangent(Box instance, SurfaceLocus locus)
    {
        if (locus.ResolveToParameter(instance, out var u, out var v, out var face))
        {
            var plane = instance.Plane;
            var xAxis = plane.XAxis;
            var yAxis = plane.YAxis;
            // Each x and y axis follows that face's c0→c1 and c0→c3 edges, and their cross product
            // equals the normal given by EvaluateNormal. For face 0, X×(−Y) = −Z.
            switch (face)
            {
                case 0: xAxis = plane.XAxis; yAxis = -plane.YAxis; break;
                case 1: xAxis = plane.XAxis; yAxis = plane.ZAxis; break;
                case 2: xAxis = plane.YAxis; yAxis = plane.ZAxis; break;
                case 3: xAxis = -plane.XAxis; yAxis = plane.ZAxis; break;
                case 4: xAxis = -plane.YAxis; yAxis = plane.ZAxis; break;
                case 5: xAxis = plane.XAxis; yAxis = plane.YAxis; break;
            }
            var (c0, c1, c2, c3) = Corners(instance, face);
            return new Plane(FaceEvaluate(c0, c1, c3, u, v), xAxis, yAxis);
        }
        return Plane.Unset;
    }

    public override bool EvaluateUV(Box instance, SurfaceLocus locus, out Vector3d u, out Vector3d v)
    {
        if (locus.ResolveToParameter(instance, out var _, out var _, out var face))
        {
            var (c0, c1, c2, c3) = Corners(instance, face);
            u = c1 - c0;
            v = c3 - c0;
            u.Unitize();
            v.Unitize();
            return true;
        }
        u = Vector3d.Zero;
        v = Vector3d.Zero;
        return false;
    }

    public override object[] Explode(Box instance)
    {
        var faces = new List<Surface>();
        for (var i = 0; i < 6; i++)
        {
            AddFace(Corners(instance, i));
        }
        return faces.ToArray();

        // A face with a collapsed edge is skipped, so the result can hold fewer than six surfaces.
        void AddFace((Point3d, Point3d, Point3d, Point3d) c)
        {
            // Validate the face has nonzero geometry
            if (c.Item1.DistanceTo(c.Item2) < 1e-32) return;
            if (c.Item1.DistanceTo(c.Item4) < 1e-32) return;

            faces.Add(NurbsSurface.CreateFromCorners(c.Item1, c.Item2, c.Item3, c.Item4));
        }
    }

    public override object[] Slice(Box instance, Plane plane, double tolerance)
    {
        // In the box plane's frame the box is axis-aligned, so its intervals form a BoundingBox
        // that Intersection.PlaneBoundingBox can use. The resulting polyline is then mapped back
        // to world space.
        var transform = Transform.PlaneToPlane(instance.Plane, Plane.WorldXY);
        var bbox = new BoundingBox(instance.X.Min, instance.Y.Min, instance.Z.Min,
            instance.X.Max, instance.Y.Max, instance.Z.Max);
        var testPlane = plane;
        testPlane.Transform(transform);
        if (!Intersection.PlaneBoundingBox(testPlane, bbox, out var curve))
            return [];

        if (curve is null || curve.Count == 0)
            return [];

        transform = Transform.PlaneToPlane(Plane.WorldXY, instance.Plane);
        curve.Transform(transform);
        // Projecting onto the input plane pulls the polyline exactly onto the plane, removing any
        // drift left by the two transforms.
        curve.Transform(Transform.PlanarProjection(plane));

        return [curve];
    }

    public override object? FlipDirection(Box instance)
    {
        return null;
    }

    public override bool EvaluateCurvature(Box instance, SurfaceLocus parameter,
        out SurfaceCurvature curvature)
    {
        // Box faces are flat, so the curvature is zero everywhere. Only the tangent frame is
        // needed for orientation, and a fixed (0.5, 0.5) parameter is stored with it.
        var axis = this.EvaluateTangent(instance, parameter);
        if (axis.IsValid)
        {
            curvature = SurfaceCurvature.Create(0, 0, new Point2d(0.5, 0.5), axis);
            return true;
        }
        curvature = null;
        return false;
    }

}
