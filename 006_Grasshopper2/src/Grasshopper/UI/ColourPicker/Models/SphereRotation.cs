using Eto.Drawing;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using static Grasshopper.UI.ColourPicker.Maths;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Immutable structure for encapsulating a rotation on a unit sphere.
    /// </summary>
    public class SphereRotation : IComparable<SphereRotation>, IEquatable<SphereRotation>
    {
        /// <summary>
        /// CTor. Does not normalise the input.
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="perpendicular">distance from plane centre</param>
        public SphereRotation(Plane plane, double perpendicular)
        {
            // Perpendicular is stored as given, without normalising.
            Perpendicular = perpendicular;
            // Ensure the centre of the plane lies at the origin.
            Plane = new Plane(Point3d.Origin, plane.XAxis, plane.YAxis);

            // The hash is built from the axes and offset rounded to two decimals, so rotations
            // within that rounding count as equal for Equals and CompareTo.
            string hash = $"{plane.XAxis.X:0.00}:{plane.XAxis.Y:0.00}:{plane.XAxis.Z:0.00},{plane.YAxis.X:0.00}:{plane.YAxis.Y:0.00}:{plane.YAxis.Z:0.00},{perpendicular:0.00}";
            // Basic hashing. Could technically be optimised to not manually compute strings, 
            // but it is unlikely that a user will rotate the sphere faster than the hashing.
            _hash = hash.GetHashCode();
        }

        #region Instance
        // .......................................................................

        private readonly int _hash;

        ///<inheritdoc/>
        public override int GetHashCode() => _hash;

        /// <summary>
        /// The perpendicular offset height from <see cref="Plane"/>.
        /// </summary>
        public double Perpendicular { get; }

        /// <summary>
        /// A geometric plane of unit scale, located at the unit sphere centre.
        /// </summary>
        public Plane Plane { get; }

        /// <summary>
        /// The <see cref="Plane.XAxis"/> of the <see cref="Plane"/>.
        /// </summary>
        public Vector3d XAxis => Plane.XAxis;

        /// <summary>
        /// The <see cref="Plane.YAxis"/> of the <see cref="Plane"/>.
        /// </summary>
        public Vector3d YAxis => Plane.YAxis;

        /// <summary>
        /// The <see cref="Plane.ZAxis"/> of the <see cref="Plane"/>.
        /// </summary>
        public Vector3d ZAxis => Plane.ZAxis;

        /// <summary>
        /// Calculate a new rotation by comparing the rotation from the start point
        /// to the end point within the circle of the specified disc.
        /// </summary>
        /// <param name="disc">disc</param>
        /// <param name="point0">First point</param>
        /// <param name="point1">Second point</param>
        /// <returns>Rotation</returns>
        public SphereRotation Rotate(CircleF disc, PointF point0, PointF point1)
        {
            // Map both points into unit disc coordinates relative to the disc centre.
            float x0 = disc.Centre.X;
            // Dividing by the radius maps the disc onto the unit disc, so a point on the rim has
            // length 1.
            float y0 = disc.Centre.Y;
            double radInv = 1.0 / disc.Radius;

            double d0_x = (point0.X - x0) * radInv;
            double d0_y = (point0.Y - y0) * radInv;

            double d1_x = (point1.X - x0) * radInv;
            double d1_y = (point1.Y - y0) * radInv;

            Point3d p0 = new Point3d(d0_x, d0_y, 0);
            Point3d q0 = new Point3d(d1_x, d1_y, 0);
            return Rotate(p0, q0);
        }

        // ......................................................................
        /// <summary>
        /// Calculate a new rotation by comparing the rotation from the start point
        /// to the end point on the unit sphere.
        /// </summary>
        public SphereRotation Rotate(Point3d point0, Point3d point1)
        {
            // The sphere takes this rotation's axes, so intersections are computed in its current
            // orientation.
            Sphere sphere = Sphere(new CircleF(0, 0, 1));
            Line line0, line1;
            Point3d tla, tlb;
            LineSphereIntersection isect0, isect1;
            Point3d ipa0, ipa1;
            Vector3d d0, d1;
            Transform trafo;
            Plane plane;

            // Check whether the point lies on the rim of the unit disc
            if (Math.Abs(Point3d.Origin.DistanceTo(point0) - 1) < .05)
            {
                // Near the rim, dragging spins the plane about the view axis by the change in
                // polar angle, e.g. from 0 to π/2 rotates by a quarter turn.
                double b0 = Math.Atan2(point0.Y, point0.X);
                double b1 = Math.Atan2(point1.Y, point1.X);
                var trf = Rhino.Geometry.Transform.Rotation((b1 - b0), Point3d.Origin);
                var pla = Plane;
                pla.Transform(trf);
                return new SphereRotation(pla, Perpendicular);
            }

            // [!] Not stable, especially near poles+handles.
            // Input points on circle of influence
            line0 = new Line(point0.X, point0.Y, 2, point0.X, point0.Y, -2);
            line1 = new Line(point1.X, point1.Y, 2, point1.X, point1.Y, -2);

            // The two calls pick their output points in opposite ways for Single versus Double
            // results.
            isect0 = Rhino.Geometry.Intersect.Intersection.LineSphere(line0, sphere, out tla, out tlb);
            isect1 = Rhino.Geometry.Intersect.Intersection.LineSphere(line1, sphere, out ipa0, out ipa1);

            if (isect0 != LineSphereIntersection.None)
            {
                if (isect0 == LineSphereIntersection.Single)
                    d0 = tla - Point3d.Origin;
                else
                    d0 = tlb - Point3d.Origin;
            }
            else
            {
                // If the line misses the sphere, the raw disc point is used as the direction.
                d0 = point0 - Point3d.Origin;

            }

            if (isect1 != LineSphereIntersection.None)
            {
                if (isect1 == LineSphereIntersection.Single)
                    d1 = ipa1 - Point3d.Origin;
                else
                    d1 = ipa0 - Point3d.Origin;
            }
            else
            {
                d1 = point1 - Point3d.Origin;
            }

            // The rotation taking d0 onto d1 is applied to the current plane, so drags build on
            // one another.
            trafo = Rhino.Geometry.Transform.Rotation(d0, d1, Point3d.Origin);
            plane = Plane;
            plane.Transform(trafo);

            return new SphereRotation(plane, Perpendicular);
        }

        /// <summary>
        /// Get the sphere.
        /// </summary>
        /// <param name="disc">Unit disc</param>
        /// <returns>Unit sphere with equivalent rolation and correct perpendicular offset.</returns>
        public Sphere Sphere(CircleF disc)
        {
            // The sphere is placed at the disc centre with this rotation's axes and the disc
            // radius.
            var centre = disc.Centre;
            return new Sphere(new Plane(new Point3d(centre.X, centre.Y, 0), XAxis, YAxis), disc.Radius);
        }

        // .......................................................................
        #endregion

        #region IEquatable
        // .......................................................................

        ///<inheritdoc/>
        int IComparable<SphereRotation>.CompareTo(SphereRotation other)
        {
            // Ordering and equality use only the rounded-value hash, so equal hashes from
            // different rotations compare as equal.
            return _hash.CompareTo(other._hash);
        }

        ///<inheritdoc/>
        bool IEquatable<SphereRotation>.Equals(SphereRotation other)
        {
            // A null argument is never equal.
            if (other == null) return false;
            return _hash.Equals(other._hash);
        }

        // .......................................................................
        #endregion
    }
    }
