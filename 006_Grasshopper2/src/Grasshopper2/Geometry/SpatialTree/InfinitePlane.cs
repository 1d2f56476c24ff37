using Rhino.Geometry;

namespace Grasshopper2.Geometry.SpatialTree
{
    /// <summary>
    /// Represents an infinite 3-dimensional plane.
    /// </summary>
    public struct InfinitePlane
    {
        /// <summary>
        /// Creates a new, infinite plane.
        /// </summary>
        /// <param name="origin">Origin.</param>
        /// <param name="normal">Normal, this is normalised automatically if necessary.</param>
        public InfinitePlane(Locus origin, Locus normal)
        {
            Origin = origin;
            Normal = normal.Normalise();
        }

        /// <summary>
        /// The plane's Z axis is taken as the normal, so "above" means the side the Z axis points
        /// to.
        /// </summary>
        public InfinitePlane(Plane plane) : this(
            new Locus(plane.Origin),
            new Locus(plane.ZAxis.X, plane.ZAxis.Y, plane.ZAxis.Z))
        { }

        public Locus Origin { get; }
        public Locus Normal { get; }

        /// <summary>Distance between this plane and a specific point.</summary>
        public double DistanceToPoint(Locus point) => Normal * (point - Origin);

        /// <summary>
        /// Squared signed distance, so side information is lost; a point 2 below and 2 above both
        /// give 4.
        /// </summary>
        public double QuadranceToPoint(Locus point) => Maths.DistanceToQuadrance(DistanceToPoint(point));

        /// <summary>Project a point onto this plane.</summary>
        public Locus Project(Locus point) => point - (point - Origin) * Normal * Normal;

        /// <summary>Project a segment onto this plane.</summary>
        public LinearSegment Project(LinearSegment line)
        {
            // The span is added to the projected start rather than the original start; since
            // projection removes the normal component either way, the projected end is the same.
            Locus a = Project(line.Point);
            Locus b = Project(a + line.Span);
            return new LinearSegment(a, b);
        }
    }
}
