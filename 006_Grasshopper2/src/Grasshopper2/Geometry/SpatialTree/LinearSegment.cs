using System;
using MathNet.Numerics;
using Rhino.Geometry;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Geometry.SpatialTree
{
    /// <summary>
    /// Represents a sampled line as a pair of loci.
    /// </summary>
    public struct LinearSegment
    {
        /// <summary>
        /// Creates a new Two-dimensional linear segment.
        /// </summary>
        /// <param name="x0">First point x-coordinate.</param>
        /// <param name="y0">First point y-coordinate.</param>
        /// <param name="x1">Second point x-coordinate.</param>
        /// <param name="y1">Second point y-coordinate.</param>
        public LinearSegment(double x0, double y0, double x1, double y1) : this(x0, y0, 0, x1, y1, 0) { }

        /// <summary>
        /// Creates a new Three-dimensional linear segment.
        /// </summary>
        /// <param name="x0">First point x-coordinate.</param>
        /// <param name="y0">First point y-coordinate.</param>
        /// <param name="z0">First point z-coordinate.</param>
        /// <param name="x1">Second point x-coordinate.</param>
        /// <param name="y1">Second point y-coordinate.</param>
        /// <param name="z1">Second point z-coordinate.</param>
        public LinearSegment(double x0, double y0, double z0, double x1, double y1, double z1)
            : this(new Locus(x0, y0, z0), new Locus(x1, y1, z1)) { }

        /// <summary>
        /// Tangent is the unit span; a zero-length segment keeps a zero tangent because Normalise
        /// returns zero vectors unchanged.
        /// </summary>
        public LinearSegment(Locus point0, Locus point1)
        {
            Point = point0;
            Span = point1 - point0;
            Tangent = Span.Normalise();
        }

        public LinearSegment(Line line)
            : this(line.FromX, line.FromY, line.FromZ, line.ToX, line.ToY, line.ToZ) { }

        public LinearSegment(LineF line)
            : this(line.Start.X, line.Start.Y, line.End.X, line.End.Y) { }

        /// <summary>Gets the origin point location of this segment.</summary>
        public Locus Point { get; }

        /// <summary>Gets the vector between the point of parameter 0, and the point of parameter 1.</summary>
        public Locus Span { get; }

        /// <summary>Gets the tangent vector of this line. This is a unit vector along the line.</summary>
        public Locus Tangent { get; }

        /// <summary>Gets the point on this segment that is closest to a test point.</summary>
        public Locus ClosestPoint(Locus point) => Point + Tangent * ((point - Point) * Tangent);

        /// <summary>
        /// Parameter 0 at Point and 1 at Point plus Span; for a span of length 4 and a projection
        /// of 2 along the tangent this gives 0.5.
        /// </summary>
        public double ClosestParameter(Locus point) => ((point - Point) * Tangent) / Span.Length;

        /// <summary>Gets the distance between this segment and a test point.</summary>
        public double DistanceTo(Locus point) => point.DistanceTo(ClosestPoint(point));

        /// <summary>Gets the quadrance between this segment and a test point.</summary>
        public double QuadranceTo(Locus point) => point.QuadranceTo(ClosestPoint(point));

        /// <summary>Gets the distance between two different lines in 3d space.</summary>
        public double DistanceTo(LinearSegment line) => Math.Sqrt(QuadranceTo(line));

        /// <summary>Gets the quadrance between between two different lines in 3d space.</summary>
        public double QuadranceTo(LinearSegment line)
        {
            // Parallel lines have a constant gap, so the distance from one point of the other line
            // is enough.
            if (!CrossingPoint(line, out double t0, out double t1)) return line.Point.QuadranceTo(ClosestPoint(line.Point));

            Locus spanPoint0 = Evaluate(t0);
            Locus spanPoint1 = line.Evaluate(t1);
            return spanPoint0.QuadranceTo(spanPoint1);
        }

        /// <summary>Returns a point on the segment given a certain parameter.</summary>
        public Locus Evaluate(double t) => Point + Span * t;

        public bool CrossingPoint(LinearSegment line, out double t0, out double t1)
        {
            double dotProduct = Tangent * line.Tangent;
            // Treated as parallel when the cosine of the angle lies within 1000 representable
            // doubles of one, which avoids dividing by nearly zero below.
            if (Precision.NumbersBetween(Math.Abs(dotProduct), 1.0) < 1000)
            {
                // Lines are parallel.
                t0 = 0;
                t1 = 0;
                return false;
            }

            double a = (line.Point - Point) * Tangent;
            double b = (line.Point - Point) * line.Tangent;

            // Closed form for the closest points of two infinite lines, giving arc lengths along
            // each unit tangent, which are then turned into span parameters.
            double l0 = (a - dotProduct * b) / (1.0 - dotProduct * dotProduct);
            double l1 = (b - dotProduct * a) / (dotProduct * dotProduct - 1.0);

            t0 = l0 / Span.Length;
            t1 = l1 / line.Span.Length;

            return true;
        }

        public bool CrossingPoint(InfinitePlane slice, out double t)
        {
            double dotProduct = slice.Normal * Span;
            // A span perpendicular to the normal runs parallel to the plane and has no single
            // crossing.
            if (Math.Abs(dotProduct) < 1E-64)
            {
                t = 0;
                return false;
            }

            Locus diff = Point - slice.Origin;
            // The parameter is along the span, so a value between 0 and 1 means the crossing lies
            // within the segment.
            t = -(slice.Normal * diff) / dotProduct;

            return true;
        }

        public LinearSegment To2D() => new LinearSegment(Point.To2D(), (Point + Span).To2D());
    }
}
