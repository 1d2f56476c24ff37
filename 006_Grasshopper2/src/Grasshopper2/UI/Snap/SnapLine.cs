using System;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;

namespace Grasshopper2.UI.Snap
{
    /// <summary>
    /// <seealso cref="Snap.ISnapElement" /> that allows for snapping to a finite or infinite line.
    /// </summary>
    /// <seealso cref="SnapCircle" />
    public sealed class SnapLine : ISnapElement
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SnapLine"/> class.
        /// </summary>
        /// <param name="line">Definition of line to snap to.</param>
        /// <param name="infinite">If <c>true</c> the line is treated as infinite in length and locations can be projected beyond the point or end specified by <paramref name="line"/>; if <c>false</c> the line is treated as finite in length and locations can not be projected beyond the point or end specified by <paramref name="line"/>.</param>
        /// <param name="radius">Furthest distance from <paramref name="line"/> that it can influence the projection of a location.</param>
        public SnapLine(LinearSegment line, bool infinite, double radius)
        {
            // Flattens the line to the plane, since snapping works on x and y only.
            line = line.To2D();

            if (line.Point.IsInfinite || line.Point.IsUnset)
            {
                throw new ArgumentException("Line must have a valid, finite starting point.");
            }

            if (line.Span.IsInfinite || line.Span.IsUnset)
            {
                throw new ArgumentException("Line must have a valid, finite span vector.");
            }

            if (line.Span.IsZero)
            {
                throw new ArgumentException("Line must have a non-zero span vector.");
            }

            Line = line;
            Infinite = infinite;
            // Negative radii are treated by their magnitude.
            Radius = Math.Abs(radius);

            Projection = SnapProjection.XY;
            // An infinite line with zero radius influences no location, so it reports no
            // projection.
            if (radius.Equals(0.0) & infinite)
            {
                Projection = SnapProjection.None;
            }
            else if (infinite)
            {
                // A vertical line (zero X span) only constrains x, and a horizontal line only
                // constrains y. DistanceTo relies on this to use a single axis.
                if (line.Span.X.Equals(0.0))
                {
                    Projection = SnapProjection.X;
                }
                else if (line.Span.Y.Equals(0.0))
                {
                    Projection = SnapProjection.Y;
                }
            }
        }

        /// <summary>
        /// Line to snap to.
        /// </summary>
        public LinearSegment Line { get; }

        /// <summary>
        /// If <c>true</c> the line is treated as infinite in length and locations can be projected beyond the point or end specified by <see cref="Line"/>; if <c>false</c> the line is treated as finite in length and locations can not be projected beyond the point or end specified by <see cref="Line"/>.
        /// </summary>
        public bool Infinite { get; }

        /// <summary>
        /// Furthest distance from <see cref="Line"/> that it can influence the projection of a location.
        /// </summary>
        public double Radius { get; }

        /// <summary>
        /// The way(s) the line(s) project locations on a 2D plane.
        /// </summary>
        public SnapProjection Projection { get; }

        /// <summary>
        /// Always returns <c>false</c>.
        /// </summary>
        public bool Disjoint => false;

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="x">Original location of x coordinate.</param>
        /// <param name="y">Original location of y coordinate.</param>
        /// <param name="limitToRadius">If <c>true</c> points that project further than register's <see cref="Radius"/> will not snap; otherwise they will snap and register's <see cref="Radius"/> will be ignored.</param>
        /// <param name="xPrime">New location of x coordinate.</param>
        /// <param name="yPrime">New location of y coordinate.</param>
        /// <param name="description">Description of what (if anything) was snapped to.</param>
        /// <returns><c>true</c> if the input points were projected onto an element according to the type of registry and its given <see cref="Radius"/>; otherwise <c>false</c>.</returns>
        public bool Project(double x, double y, bool limitToRadius, out double xPrime, out double yPrime, out string description)
        {
            xPrime = 0;
            yPrime = 0;
            description = null;
            return false;
        }

        /// <summary>
        /// Returns the distance from a location to this element.
        /// </summary>
        /// <param name="x">X coordinate of location.</param>
        /// <param name="y">Y coordinate of location.</param>
        /// <returns>Distance from point to element.</returns>
        public double DistanceTo(double x, double y)
        {
            if (Infinite)
            {
                if (Projection == SnapProjection.X)
                {
                    // Vertical infinite line: the distance is just the horizontal gap to the
                    // line's x.
                    return Math.Abs(x - Line.Point.X);
                }

                if (Projection == SnapProjection.Y)
                {
                    return Math.Abs(y - Line.Point.Y);
                }
            }

            // Finite lines and sloped infinite lines use the true point-to-segment or
            // point-to-line distance.
            return Line.DistanceTo(new Locus(x, y, 0));
        }

        /// <summary>
        /// Attempt to project a location to this element.
        /// </summary>
        /// <param name="x">Original location of x coordinate.</param>
        /// <param name="y">Original location of y coordinate.</param>
        /// <param name="limitToRadius">If <c>true</c> points that project further than this element's <see cref="Radius"/> will not project; otherwise they will project.</param>
        /// <param name="xPrime">New location of x coordinate.</param>
        /// <param name="yPrime">New location of y coordinate.</param>
        /// <returns><c>true</c> if the input points were projected onto an element according to the type of registry and <paramref name="limitToRadius"/>; otherwise <c>false</c>.</returns>
        public bool Project(double x, double y, bool limitToRadius, out double xPrime, out double yPrime)
        {
            xPrime = x;
            yPrime = y;
            Locus L = new(x, y, 0);
            // t is 0 at Line.Point and 1 at its end. Finite lines clamp t so that the result stays
            // on the segment.
            double t = Line.ClosestParameter(L);
            if (!Infinite)
            {
                t = t.Clip(0, 1);
            }

            Locus pnt = Line.Evaluate(t);

            // On failure, the outputs keep the input coordinates.
            if (limitToRadius && L.DistanceTo(pnt) > Radius)
            {
                return false;
            }

            xPrime = pnt.X;
            yPrime = pnt.Y;
            return true;
        }
    }
}
