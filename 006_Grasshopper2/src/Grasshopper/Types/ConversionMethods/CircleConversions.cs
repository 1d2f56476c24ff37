using System;
using System.Linq;
using System.Numerics;

using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;

using Rhino.Collections;
using Rhino.Geometry;

using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
    /// <summary>
    /// Contains a collection of built-in methods for converting curve-like
    /// instances to circle instances.
    /// </summary>
    public class CircleConversions : ConversionRepository
    {
        static readonly string ArcMessage         = FormatMessage("Arc", "Circle", "The arc is completed into a circle.");
        static readonly string CurveMessage       = FormatMessage("Curve", "Circle", "The spanning circle of the flattened curve is computed.");
        static readonly string SphereMessage      = FormatMessage("Sphere", "Circle", "The sphere equator is extracted.");
        static readonly string CylinderMessage    = FormatMessage("Cylinder", "Circle", "The cylinder equator is extracted.");
        static readonly string TubeMessage        = FormatMessage("Tube", "Circle", "The tube base circle is extracted.");
        static readonly string TorusMessage       = FormatMessage("Torus", "Circle", "The torus main spline is extracted.");
        static readonly string ConeMessage        = FormatMessage("Cone", "Circle", "The cone base circle is extracted.");
        static readonly string ShapeMessage       = FormatMessage("Shape", "Circle", "A spanning circle of the shape is computed.");
        static readonly string NumberMessage      = FormatMessage("Number", "Circle", "A horizontal circle centred on the world origin is created.");
        static readonly string ComplexMessage     = FormatMessage("Complex", "Circle", "A circle coincident with the complex number is created.");
        static readonly string PointMessage       = FormatMessage("Point", "Circle", "A horizontal unit circle centred on the point is created.");
        static readonly string PlaneMessage       = FormatMessage("Plane", "Circle", "An aligned unit circle centred on the plane is created.");
        static readonly string VectorMessage      = FormatMessage("Vector", "Circle", "A unit circle with the vector normal is created.");

        /// <summary>
        /// Convert double to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(double from, out Circle to, out string message)
        {
            // convert radius as default.
            to = new Circle(Plane.WorldXY, from);
            // The number is used as the radius, so a negative or zero value gives whatever Circle
            // produces for that radius; no check is made.
            message = NumberMessage;
            return Merit.Strange;
        }
        
        /// <summary>
        /// Convert int to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(int from, out Circle to, out string message)
        {
            // convert radius as default.
            to = new Circle(Plane.WorldXY,from);
            message = NumberMessage;
            return Merit.Strange;
        }
        
        /// <summary>
        /// Convert complex to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Complex from, out Circle to, out string message)
        {
            // convert modulus to radius as default.
            to = new Circle(Plane.WorldXY, from.Magnitude);
            // The modulus sets the radius and the phase is dropped; for example, 3+4i gives radius
            // 5 on WorldXY.
            message = ComplexMessage;
            return Merit.Strange;
        }
        
        /// <summary>
        /// Convert point to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Point3d from, out Circle to, out string message)
        {
            // convert radius as default.
            to = new Circle(from, 1);
            message = PointMessage;
            return Merit.Strange;
        }
        
        /// <summary>
        /// Convert plane to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Plane from, out Circle to, out string message)
        {
            // convert radius as default.
            to = new Circle(from, 1);
            message = PlaneMessage;
            return Merit.Strange;
        }
        
        /// <summary>
        /// Convert vector to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Vector3d from, out Circle to, out string message)
        {
            // convert radius as default.
            to = new Circle(new Plane(Point3d.Origin, from), 1);
            message = VectorMessage;
            return Merit.Strange;
        }

        /// <summary>
        /// Convert triangle to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Triangle from, out Circle to, out string message)
        {
            // The circumcircle passes through all three corners, so it encloses the triangle; for
            // an obtuse triangle it is larger than the smallest enclosing circle.
            to = from.CircumCircle;
            message = CurveMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Rectangle3d from, out Circle to, out string message)
        {
            // The rectangle plane origin sits at a corner, so it is moved to the centre before the
            // circle is built.
            var c = from.Center;
            var p = from.Plane;
            p.Origin = c;

            // The radius is half the diagonal; for example, a 6 by 8 rectangle gives radius 5
            // through all four corners.
            var r = c.DistanceTo(from.Corner(0));
            to = new Circle(p, r);

            message = CurveMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Polyline from, out Circle to, out string message)
        {
            // Points are flattened onto a best-fit plane so that a 2D enclosing circle can be
            // computed; an incoherent set such as too few or coincident points fails here.
            if (Plane.FitPlaneToPoints(from, out var plane) == PlaneFitResult.Failure)
            {
                to = default;
                message = "Polyline could not be flattened.";
                return Merit.Zilch;
            }

            var points = new Point2d[from.Count];
            for (int i = 0; i < from.Count; i++)
            {
                // Each point is projected onto the plane, so its out-of-plane deviation is
                // discarded.
                plane.ClosestParameter(from[i], out var local_x, out var local_y);
                points[i] = new Point2d(local_x, local_y);
            }

            if (Circle.TrySmallestEnclosingCircle(points, 1e-6, out var s, out var indices))
            {
                // The 2D centre is mapped back into world space and becomes the circle origin,
                // keeping the fitted plane's orientation.
                var point = plane.PointAt(s.Center.X, s.Center.Y);
                plane.Origin = point;
                to = new Circle(plane, s.Radius);
                
                message = CurveMessage;
                return Merit.Plausible;
            }

            to = default;
            message = "No spanning circle could be created around the curve.";
            return Merit.Zilch;
        }
        
        /// <summary>
        /// Convert arc (as curve) to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Arc from, out Circle to, out string message)
        {
            to = new Circle(from.Plane, from.Radius);
            message = ArcMessage;
            return Merit.Direct;
        }

        public static Merit Convert(Ellipse from, out Circle to, out string message)
        {
            // Using the larger radius keeps the ellipse inside the circle; for example, radii 3
            // and 5 give radius 5.
            to = new Circle(from.Plane, Math.Max(from.Radius1, from.Radius2));
            message = CurveMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Curve from, out Circle to, out string message)
        {
            // An exact circle within 0.001 is returned directly; any other curve falls back to
            // sampling followed by an enclosing circle.
            if (from.TryGetCircle(out to, 0.001))
            {
                message = CurveMessage;
                return Merit.Plausible;
            }
            else
            {
                var polyline = new Polyline();
                for (int i = 0; i < from.SpanCount; i++)
                {
                    var interval = from.SpanDomain(i);
                    // Twenty-one steps of 0.05 cover [0, 1] of each span. This loop produces 21
                    // samples per span.
                    for (int j = 0; j <= 20; j++)
                    {
                        double t = interval.ParameterAt(j * 0.05);
                        polyline.Add(from.PointAt(t));
                    }
                }

                return Convert(polyline, out to, out message);
            }
        }

        /// <summary>
        /// Convert sphere to circle.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Sphere from, out Circle to, out string message)
        {
            // The equator has the same radius as the sphere and lies in the plane through its
            // centre.
            to = new Circle(from.EquatorialPlane, from.Radius);
            message = SphereMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Cylinder from, out Circle to, out string message)
        {
            var plane = from.BasePlane;
            // The average of the two heights gives the mid-height; for example, heights 0 and 10
            // move the origin 5 along the axis.
            double h = 0.5 * from.Height1 + 0.5 * from.Height2;
            plane.Origin += from.Axis * h;

            to = new Circle(plane, from.Radius);
            message = CylinderMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Rhino.Geometry.Cone from, out Circle to, out string message)
        {
            var plane = from.Plane;
            // The cone plane origin is the apex, so the circle is moved to the base point where
            // the radius applies.
            plane.Origin = from.BasePoint;

            to = new Circle(plane, from.Radius);
            message = ConeMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Tube from, out Circle to, out string message)
        {
            // The two true flags pick one particular edge among the tube's four.
            to = from.Edge(true, true);
            message = TubeMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Torus from, out Circle to, out string message)
        {
            to = new Circle(from.Plane, from.MajorRadius);
            message = TorusMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Box from, out Circle to, out string message)
        {
            var plane = from.Plane;
            plane.Origin = from.Center;

            // The radius covers the XY footprint corners only; the Z extent is ignored. For
            // example, a 6 by 8 footprint gives radius 5.
            double x = 0.5 * from.X.Length, y = 0.5 * from.Y.Length;
            double radius = Math.Sqrt(x * x + y * y);

            to = new Circle(plane, radius);
            message = ShapeMessage;
            return Merit.Strange;
        }

        public static Merit Convert(BoundingBox from, out Circle to, out string message)
        {
            return Convert(new Box(from), out to, out message);
        }
    }
}
