/*
 * Implements surface queries for RhinoCommon Surface objects: bounding box, closedness, planarity,
 * Brep conversion, closest-point search, evaluation at a locus, and direction flipping. Evaluation
 * methods first turn a SurfaceLocus into (u, v) through ToUV, which takes parameters as given and
 * projects points onto the surface. PlaneDeviation is shared with the SubD surface assistant to
 * measure how far geometry lies from a fitted plane.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Linq;

namespace Grasshopper.Types.Assistants
{
    public sealed class SurfaceSurfaceAssistant : SurfaceAssistant<Rhino.Geometry.Surface>
    {
        public override BoundingBox BoundingBox(Rhino.Geometry.Surface instance) => instance.GetBoundingBox(true);

        public override bool IsClosed(Rhino.Geometry.Surface instance) => instance.IsSolid;

        public override bool IsPlanar(Rhino.Geometry.Surface instance, double tolerance)
        {
            return instance.IsPlanar(tolerance);
        }

        public override void IsPlanar(Rhino.Geometry.Surface instance, out Plane plane, out double deviation)
        {
            // A plane is requested with a tolerance of 1000, and the actual flatness is then
            // measured by PlaneDeviation; when no plane is found the deviation is positive
            // infinity.
            if (!instance.TryGetPlane(out plane, 1000))
            {
                deviation = double.PositiveInfinity;
                return;
            }

            deviation = PlaneDeviation(instance, plane);
        }

        /// <summary>
        /// The bounding box is taken in the plane's own coordinates, so Z is the distance from the
        /// plane; for Z ranging from -0.2 to 0.5 the deviation is 0.5.
        /// </summary>
        internal static double PlaneDeviation(GeometryBase geometry, Plane plane)
        {
            var box = geometry.GetBoundingBox(plane);
            return Math.Max(Math.Abs(box.Min.Z), Math.Abs(box.Max.Z));
        }

        public override Brep ConvertToBrep(Rhino.Geometry.Surface instance) => instance.ToBrep();

        public override SurfaceLocus FindClosestParameter(Rhino.Geometry.Surface instance, Point3d point)
        {
            if (!instance.ClosestPoint(point, out var u, out var v))
                return SurfaceLocus.None;

            // Face index -1 marks a locus on a single surface with no face to select.
            return SurfaceLocus.FromParameter(new Point2d(u, v), -1);
        }

        /// <summary>
        /// Parameter loci supply (u, v) directly, and point loci are projected with ClosestPoint;
        /// any other kind fails with u = v = 0.
        /// </summary>
        private static bool ToUV(Rhino.Geometry.Surface surface, SurfaceLocus locus, out double u, out double v)
        {
            switch (locus.Kind)
            {
                case SurfaceLocusKind.Parameter:
                    u = ((Point2d)locus.Value).X;
                    v = ((Point2d)locus.Value).Y;
                    return true;

                case SurfaceLocusKind.Point:
                    return surface.ClosestPoint((Point3d)locus.Value, out u, out v);
            }

            u = 0;
            v = 0;
            return false;
        }

        public override Point3d EvaluatePosition(Rhino.Geometry.Surface instance, SurfaceLocus parameter)
        {
            if (ToUV(instance, parameter, out var u, out var v))
                return instance.PointAt(u, v);

            return Point3d.Unset;
        }

        public override Vector3d EvaluateNormal(Rhino.Geometry.Surface instance, SurfaceLocus parameter)
        {
            if (ToUV(instance, parameter, out var u, out var v))
                return instance.NormalAt(u, v);

            return Vector3d.Unset;
        }

        public override Plane EvaluateTangent(Rhino.Geometry.Surface instance, SurfaceLocus parameter)
        {
            // FrameAt is called only when ToUV succeeds, and a failure at either step gives
            // Plane.Unset.
            return ToUV(instance, parameter, out var u, out var v) && instance.FrameAt(u, v, out var plane) ? plane : Plane.Unset;
        }

        public override bool EvaluateUV(Rhino.Geometry.Surface instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            if (ToUV(instance, parameter, out var x, out var y))
            {
                instance.EvaluateUvDirections(new Point2d(x, y), out u, out v);
                return true;
            }

            u = Vector3d.Unset; v = Vector3d.Unset;
            return false;
        }

        /// <summary>
        /// A plain surface is returned as its own single piece.
        /// </summary>
        public override object[] Explode(Rhino.Geometry.Surface instance)
        {
            return new object[] { instance };
        }

        public override object[] Slice(Rhino.Geometry.Surface instance, Plane plane, double tolerance)
        {
            var bbox = instance.GetBoundingBox(false);
            Intersection.PlaneBoundingBox(plane, bbox, out var poly);
            return new object[0];
        }

        public override object FlipDirection(Rhino.Geometry.Surface instance)
        {
            // Reverses the v direction and then restores the original v interval, so parameter
            // values keep the same range on the reversed surface that is returned.
            var dom = instance.Domain(1);
            instance = instance.Reverse(1);
            instance.SetDomain(1, dom);
            return instance;
        }
    }
}
