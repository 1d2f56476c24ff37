/*
 * Presents a Rhino Box as a six-faced closed surface. Each face has an index from 0 to 5 and a (u,
 * v) pair clipped to 0..1. Corners holds the single face table, and positions, closest points,
 * tangents and exploded faces are all built from it. ToUV normalises every incoming locus first,
 * turning a point locus into a face parameter through FindClosestParameter before any evaluation.
 * Slicing works in the box's own frame, where the box is an axis-aligned bounding box, and maps
 * the result back.
 */
using Grasshopper.Types.Shapes;
using Grasshopper.Types.Assistant;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Grasshopper.Types.Assistants;

public sealed class BoxSurfaceAssistant : SurfaceAssistant<Box>
{
    public override BoundingBox BoundingBox(Box instance)
    {
        return instance.BoundingBox;
    }

    public override Brep ConvertToBrep(Box instance)
    {
        return Brep.CreateFromBox(instance);
    }

    public override bool IsClosed(Box instance)
    {
        return true;
    }

    public override bool IsPlanar(Box instance, double tolerance)
    {
        // The deviation from the other overload is the shortest side length, so the box counts as
        // planar only if that side is within tolerance.
        IsPlanar(instance, out _, out var deviation);
        return deviation <= tolerance;
    }


    public override void IsPlanar(Box instance, out Plane plane, out double deviation)
    {
        // Interval lengths can be negative for decreasing intervals, so absolute values are
        // compared.
        var x = Math.Abs(instance.X.Length);
        var y = Math.Abs(instance.Y.Length);
        var z = Math.Abs(instance.Z.Length);

        // The plane spans the two longer directions, and ties drop X before Y. For sizes x=5, y=1,
        // z=3, x<=y fails and y<=z holds, so the plane spans X and Z with deviation 1.
        if (x <= y && x <= z)
            plane = new Plane(instance.Center, instance.Plane.YAxis, instance.Plane.ZAxis);
        else if (y <= z)
            plane = new Plane(instance.Center, instance.Plane.XAxis, instance.Plane.ZAxis);
        else
            plane = new Plane(instance.Center, instance.Plane.XAxis, instance.Plane.YAxis);

        deviation = Maths.Min(x, y, z);
    }

    public override SurfaceLocus FindClosestParameter(Box instance, Point3d point)
    {
        var d = double.PositiveInfinity;
        var locus = SurfaceLocus.None;
        // Every face is tested and only a strictly nearer face replaces the current one, so on a
        // tie the lower face index wins.
        for (var face = 0; face < 6; face++)
        {
            // The third corner is discarded and D is bound to c, so u runs from A toward B and v
            // runs from A toward D.
            var (a, b, _, c) = Corners(instance, face);
            var cp = FaceClosestPoint(a, b, c, point, out var u, out var v);
            var cd = cp.DistanceTo(point);
            if (cd < d)
            {
                d = cd;
                locus = SurfaceLocus.FromParameter(new Point2d(u, v), face);
            }
        }

        return locus;
    }

    private static Point3d FaceClosestPoint(Point3d a, Point3d b, Point3d c, Point3d p, out double u, out double v)
    {
        var uLength = a.DistanceTo(b);
        var vLength = a.DistanceTo(c);

        // When both edges have collapsed, the face is a single point and its centre parameter is
        // reported.
        if (Math.Abs(uLength) < 1e-64 && Math.Abs(vLength) < 1e-64)
        {
            u = 0.5;
            v = 0.5;
            return a;
        }

        // When only one edge has collapsed, the face is a segment; the collapsed direction gets
        // 0.5 and the other is found on the line.
        if (Math.Abs(uLength) < 1e-64)
        {
            var local = new Line(a, c);
            u = 0.5;
            v = local.ClosestParameter(p).Clip(0, 1);
            return local.PointAt(v);
        }

        if (Math.Abs(vLength) < 1e-64)
        {
            var local = new Line(a, b);
            u = local.ClosestParameter(p).Clip(0, 1);
            v = 0.5;
            return local.PointAt(u);
        }

        // The plane's origin is a and its X axis points toward b. Its plane coordinates are
        // lengths, so dividing by the edge lengths normalises them. On a 2 by 4 face, a projection
        // at (1, 5) gives u=0.5 and v=1.25, which is clipped to 1.
        var plane = new Plane(a, b, c);
        plane.ClosestParameter(p, out var pu, out var pv);
        u = (pu / uLength).Clip(0, 1);
        v = (pv / vLength).Clip(0, 1);
        return FaceEvaluate(a, b, c, u, v);
    }

    private static Point3d FaceEvaluate(Point3d a, Point3d b, Point3d c, double u, double v)
    {
        // With u=v=0.5 this gives the face centre; values outside 0..1 extrapolate beyond the
        // face.
        return a + u * (b - a) + v * (c - a);
    }

    /// <summary>
    /// Faces 0 and 5 are the Z=0 and Z=1 sides, faces 1 and 3 are Y=0 and Y=1, and faces 2 and 4
    /// are X=1 and X=0. D is always the corner adjacent to A opposite B, and the normals and
    /// tangents below follow this ordering.
    /// </summary>
    private static (Point3d A, Point3d B, Point3d C, Point3d D) Corners(Box box, int face)
    {
        switch (face)
        {
            case 0: return (box.PointAt(0, 1, 0), box.PointAt(1, 1, 0), box.PointAt(1, 0, 0), box.PointAt(0, 0, 0));
            case 1: return (box.PointAt(0, 0, 0), box.PointAt(1, 0, 0), box.PointAt(1, 0, 1), box.PointAt(0, 0, 1));
            case 2: return (box.PointAt(1, 0, 0), box.PointAt(1, 1, 0), box.PointAt(1, 1, 1), box.PointAt(1, 0, 1));
            case 3: return (box.PointAt(1, 1, 0), box.PointAt(0, 1, 0), box.PointAt(0, 1, 1), box.PointAt(1, 1, 1));
            case 4: return (box.PointAt(0, 1, 0), box.PointAt(0, 0, 0), box.PointAt(0, 0, 1), box.PointAt(0, 1, 1));
            case 5: return (box.PointAt(0, 0, 1), box.PointAt(1, 0, 1), box.PointAt(1, 1, 1), box.PointAt(0, 1, 1));
            default: throw new IndexOutOfRangeException("Box faces only go up to 5.");
        }
    }

    private bool ToUV(Box box, SurfaceLocus locus, out double u, out double v, out int f)
    {
        u = 0.0;
        v = 0.0;

        switch (locus.Kind)
        {
            case SurfaceLocusKind.Parameter:
            {
                f = locus.Face;
                // A face of -1 is read as face 0. When this method returns false, f is left at the
                // rejected index, so callers must check the result.
                if (f == -1) f = 0;
                else if (f is < 0 or > 5) return false;

                u = ((Point2d)locus.Value).X;
                v = ((Point2d)locus.Value).Y;
                return true;
            }

            case SurfaceLocusKind.Point:
            {
                var point = (Point3d)locus.Value;
                var param = FindClosestParameter(box, point);
                // FindClosestParameter yields either a parameter locus with a face from 0 to 5 or
                // None, so this recursion stops after one step.
                return ToUV(box, param, out u, out v, out f);
            }

            default:
            {
                u = 0.0;
                v = 0.0;
                f = -1;
                return false;
            }
        }
    }

    public override Point3d EvaluatePosition(Box instance, SurfaceLocus parameter)
    {
        if (ToUV(instance, parameter, out var u, out var v, out var f))
        {
            var (a, b, _, c) = Corners(instance, f);
            return FaceEvaluate(a, b, c, u, v);
        }

        return Point3d.Unset;
    }

    public override Vector3d EvaluateNormal(Box instance, SurfaceLocus parameter)
    {
        // The normal is constant across a face, so only the face index matters and u and v are
        // ignored.
        if (ToUV(instance, parameter, out _, out _, out var f))
        {
            switch (f)
            {
                case 0: return -instance.Plane.ZAxis;
                case 1: return -instance.Plane.YAxis;
                case 2: return instance.Plane.XAxis;
                case 3: return instance.Plane.YAxis;
                case 4: return -instance.Plane.XAxis;
                case 5: return instance.Plane.ZAxis;
            }
        }

        return Vector3d.Unset;
    }

    public override Plane EvaluateTangent(Box instance, SurfaceLocus parameter)
    {
        if (ToUV(instance, parameter, out var u, out var v, out var f))
        {
            var plane = instance.Plane;
            var pu = plane.XAxis;
            var pv = plane.YAxis;

            switch (f)
            {
                // Face 0 pairs X with -Y so that the frame's normal is -Z, matching EvaluateNormal
                // for the bottom face.
                case 0:
                    pu = plane.XAxis;
                    pv = -plane.YAxis;
                    break; 
                case 1:
                    pu = plane.XAxis;
                    pv = plane.ZAxis;
                    break;
                case 2:
                    pu = plane.YAxis;
                    pv = plane.ZAxis;
                    break;
                case 3:
                    pu = -plane.XAxis;
                    pv = plane.ZAxis;
                    break;
                case 4:
                    pu = -plane.YAxis;
                    pv = plane.ZAxis;
                    break;
                case 5:
                    pu = plane.XAxis;
                    pv = plane.YAxis;
                    break;
            }

            var (a, b, _, c) = Corners(instance, f);
            // The tangent frame's origin is the evaluated point, while its axes come from the box
            // plane.
            var o = FaceEvaluate(a, b, c, u, v);
            return new Plane(o, pu, pv);
        }

        return Plane.Unset;
    }

    public override bool EvaluateUV(Box instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
    {
        if (ToUV(instance, parameter, out _, out _, out var f))
        {
            // The directions are taken from the face edges A→B and A→D instead of the box axes, so
            // on a face with a collapsed edge one of them has zero length.
            var (a, b, c, d) = Corners(instance, f);
            u = b - a;
            v = d - a;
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
            var (a, b, c, d) = Corners(instance, i);
            // Faces with a collapsed edge are skipped. A box of zero height keeps only faces 0 and
            // 5, because faces 1 to 4 all have A and D coincident.
            if (a.DistanceTo(b) < 1e-32) continue;
            if (a.DistanceTo(d) < 1e-32) continue;
            faces.Add(NurbsSurface.CreateFromCorners(a, b, c, d));
        }

        return faces.ToArray();
    }

    public override object[] Slice(Box instance, Plane plane, double tolerance)
    {
        // The cutting plane is mapped into the box frame, where the box's intervals form an
        // axis-aligned bounding box that Intersection.PlaneBoundingBox can handle.
        var boxTransform = Transform.PlaneToPlane(instance.Plane, Plane.WorldXY);
        var bbox = new BoundingBox(instance.X.Min, instance.Y.Min, instance.Z.Min, instance.X.Max, instance.Y.Max, instance.Z.Max);
        var p = plane;
        p.Transform(boxTransform);
        if (!Intersection.PlaneBoundingBox(p, bbox, out var polyline)) return Array.Empty<object>();
        if (polyline == null || polyline.Count == 0) return Array.Empty<object>();

        var transform = Transform.PlaneToPlane(Plane.WorldXY, instance.Plane);
        polyline.Transform(transform);
        // After mapping back to the box frame, the polyline is projected onto the original cutting
        // plane so that its vertices lie on that plane.
        polyline.Transform(Transform.PlanarProjection(plane));

        return new object[] { polyline };
    }

    public override object FlipDirection(Box instance)
    {
        // The same box is returned. Face normals come from the fixed face table and are not stored
        // on the box.
        return instance;
    }
}
