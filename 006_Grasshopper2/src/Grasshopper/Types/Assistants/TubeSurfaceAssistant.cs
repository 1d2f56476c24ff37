/*
 * Adapts a tube, a profile revolved about the normal of its plane, to the generic surface queries.
 * Each point evaluation first turns the given locus into u and v, either by taking stored
 * parameters directly or by finding the closest parameters to a 3D point, and then reads the
 * tube's own evaluators. Exploding revolves each profile segment into its own surface, unless the
 * tube is a shell. Planarity is judged only from the height along the axis.
 */
using System;

using Rhino.Geometry;

using Grasshopper.Types.Shapes;
using Grasshopper.Types.Assistant;

namespace Grasshopper.Types.Assistants
{
    public sealed class TubeSurfaceAssistant : SurfaceAssistant<Tube>
    {
        public override BoundingBox BoundingBox(Tube instance)
        {
            return instance.BoundingBox;
        }

        public override Brep ConvertToBrep(Tube instance)
        {
            return instance.ToBrep();
        }

        /// <summary>
        /// Only parameter loci and point loci are accepted. Any other kind throws, so every
        /// evaluation method that calls this fails for those loci.
        /// </summary>
        private void ToUV(Tube instance, SurfaceLocus locus, out double u, out double v)
        {
            switch (locus.Kind)
            {
                case SurfaceLocusKind.Parameter:
                    Point2d point = (Point2d)locus.Value;
                    u = point.X;
                    v = point.Y;
                    return;

                case SurfaceLocusKind.Point:
                    instance.ClosestParameters((Point3d)locus.Value, out u, out v);
                    return;

                default:
                    throw new Exception("Unrecognised surface locus kind: " + locus.Kind);
            }
        }

        public override SurfaceLocus FindClosestParameter(Tube instance, Point3d point)
        {
            instance.ClosestParameters(point, out double U, out double V);
            return SurfaceLocus.FromParameter(new Point2d(U, V), -1);
        }

        public override Vector3d EvaluateNormal(Tube instance, SurfaceLocus parameter)
        {
            ToUV(instance, parameter, out double u, out double v);
            return instance.NormalAt(u, v);
        }

        public override Point3d EvaluatePosition(Tube instance, SurfaceLocus parameter)
        {
            ToUV(instance, parameter, out double u, out double v);
            return instance.PointAt(u, v);
        }

        public override Plane EvaluateTangent(Tube instance, SurfaceLocus parameter)
        {
            ToUV(instance, parameter, out double u, out double v);
            return instance.TangentAt(u, v);
        }

        public override bool EvaluateUV(Tube instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            ToUV(instance, parameter, out double U, out double V);
            Point3d point = instance.PointAt(U, V);
            // U serves as the rotation angle: the profile is rotated about the axis by U, and its
            // tangent at the evaluated point gives the v direction. The u direction is the plane's
            // Y axis turned by the same angle.
            var profile = instance.Profile;
            profile.Transform(Transform.Rotation(U, instance.Plane.Normal, instance.Plane.Origin));
            v = profile.TangentAt(profile.ClosestParameter(point));
            u = instance.Plane.YAxis;
            u.Rotate(U, instance.Plane.Normal);
            return true;
        }

        public override Object[] Explode(Tube instance)
        {
            // A shell is returned whole. Otherwise each profile segment is revolved about an axis
            // from the plane origin along its normal, one surface per segment.
            if (instance.IsShell) return new Object[] { instance };

            var normal = new Line(instance.Plane.Origin, instance.Plane.PointAt(0, 0, 1));
            var profile = instance.Profile;
            var _ = new Object[profile.SegmentCount];
            for (int i = 0; i < _.Length; ++i)
                _[i] = RevSurface.Create(profile.SegmentAt(i), normal);

            return _;
        }

        public override Object[] Slice(Tube instance, Plane plane, double tolerance)
        {
            return new Object[0];
        }

        public override Object FlipDirection(Tube instance)
        {
            return instance;
        }

        public override bool IsClosed(Tube instance)
        {
            return !instance.IsShell;
        }

        public override bool IsPlanar(Tube instance, double tolerance)
        {
            // A tube with no height lies within its base plane, so the height is compared directly
            // with the tolerance.
            return instance.Height <= tolerance;
        }

        public override void IsPlanar(Tube instance, out Plane plane, out double deviation)
        {
            plane = instance.Plane;
            // Moving the plane to mid-height keeps every point within half the height of it, which
            // is the reported deviation.
            plane.Translate(plane.Normal * instance.Height / 2);
            deviation = instance.Height / 2;
        }
    }
}
