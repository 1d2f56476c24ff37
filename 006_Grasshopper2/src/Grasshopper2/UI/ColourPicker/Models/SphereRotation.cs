/*
 * Holds an orientation of the colour sphere as a plane at the world origin plus a Perpendicular
 * value, and turns mouse drags across its on-screen disc into new orientations. Rotate maps two
 * screen points into unit disc coordinates and lifts them onto the unit sphere. It then returns a
 * new instance rotated from the first point to the second, leaving the current instance unchanged.
 * Equality, ordering and hashing all use one hash of the rounded axis components and
 * Perpendicular.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public class SphereRotation : IComparable<SphereRotation>, IEquatable<SphereRotation>
    {
        private readonly int _hash;

        public SphereRotation(Plane plane, double perpendicular)
        {
            Perpendicular = perpendicular;

            // Only the axes are kept; the plane's origin is reset to the world origin.
            Plane = new Plane(Point3d.Origin, plane.XAxis, plane.YAxis);

            // Components are formatted to two decimals, so orientations that differ by less than
            // that rounding share a hash and therefore compare and test equal.
            string str = string.Format("{0:0.00}:{1:0.00}:{2:0.00},{3:0.00}:{4:0.00}:{5:0.00},{6:0.00}",
              plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z, plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z, perpendicular);
            _hash = str.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _hash;
        }

        public double Perpendicular { get; }
        public Plane Plane { get; }

        public Vector3d XAxis => Plane.XAxis;
        public Vector3d YAxis => Plane.YAxis;
        public Vector3d ZAxis => Plane.ZAxis;

        public SphereRotation Rotate(CircleF disc, PointF point0, PointF point1)
        {
            double cx = disc.Centre.X;
            double cy = disc.Centre.Y;
            double iR = 1 / disc.Radius;

            // Screen points become coordinates relative to the disc centre, scaled so the rim lies
            // at length 1.
            double x0 = (point0.X - cx) * iR;
            double y0 = (point0.Y - cy) * iR;

            double x1 = (point1.X - cx) * iR;
            double y1 = (point1.Y - cy) * iR;

            var from = new Point3d(x0, y0, 0);
            var to = new Point3d(x1, y1, 0);

            return Rotate(from, to);
        }
        
        public SphereRotation Rotate(Point3d point0, Point3d point1)
        {
            // Vertical lines from z=2 to z=-2 pass through each point and hit the unit sphere.
            // When a line only touches the sphere, the second output point is used; otherwise the
            // first is used.
            var sphere = Sphere(new CircleF(0, 0, 1));
            var line0 = new Line(point0.X, point0.Y, 2, point0.X, point0.Y, -2);
            var line1 = new Line(point1.X, point1.Y, 2, point1.X, point1.Y, -2);
            var intersection0 = Intersection.LineSphere(line0, sphere, out var a0, out var a1);
            var intersection1 = Intersection.LineSphere(line1, sphere, out var b0, out var b1);

            var v0 = intersection0 == LineSphereIntersection.Single ? a1 - Point3d.Origin : a0 - Point3d.Origin;
            var v1 = intersection1 == LineSphereIntersection.Single ? b1 - Point3d.Origin : b0 - Point3d.Origin;

            // A drag that starts within 0.05 of the rim instead spins the sphere about the view
            // axis by the change in polar angle; e.g. a drag from (1,0) to (0,1) rotates a quarter
            // turn.
            if (Math.Abs(Point3d.Origin.DistanceTo(point0) - 1) < 0.05)
            {
                double angle = Math.Atan2(point0.Y, point0.X);
                double angle2 = Math.Atan2(point1.Y, point1.X);

                var transform = Transform.Rotation(angle2 - angle, Point3d.Origin);

                var copy = Plane;
                copy.Transform(transform);

                return new SphereRotation(copy, Perpendicular);
            }

            // Elsewhere on the disc, the rotation turns the first sphere point onto the second
            // about the origin.
            var rotation = Transform.Rotation(v0, v1, Point3d.Origin);
            var plane = Plane;
            plane.Transform(rotation);

            return new SphereRotation(plane, Perpendicular);
        }
        
        public Sphere Sphere(CircleF disc)
        {
            var centre = disc.Centre;

            // The sphere is centred on the disc centre in the z=0 plane and oriented by this
            // rotation's axes.
            return new Sphere(new Plane(new Point3d(centre.X, centre.Y, 0), XAxis, YAxis), disc.Radius);
        }
        
        int IComparable<SphereRotation>.CompareTo(SphereRotation other)
        {
            // Ordering by hash gives a consistent order, not a geometric one.
            return _hash.CompareTo(other._hash);
        }

        bool IEquatable<SphereRotation>.Equals(SphereRotation other)
        {
            if (other == null) return false;

            return _hash.Equals(other._hash);
        }
    }
}
