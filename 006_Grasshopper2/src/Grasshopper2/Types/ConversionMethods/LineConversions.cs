/*
 * Produces Line values from vectors, document references, polylines and curves, and fits a bounded
 * line through a point set. Polylines go through TryGetLine, which accepts only vertices that
 * advance in order along the chord from the first point to the last.
 */
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.ConversionMethods
{
    public class LineConversions : ConversionRepository
    {
        /// <summary>
        /// The maximum distance an interior polyline vertex may lie off the chord. It is also
        /// passed to IsLinear for curves.
        /// </summary>
        private const double LinearTolerance = 1.0e-6;

        [Merit(Merit.Fair)]
        [Explanation("Creates a line from the origin along the vector direction.")]
        public static void Convert(Vector3d from, out Line to)
        {
            // The line runs from the origin to the vector's tip, so its length equals the vector's
            // length.
            to = new Line(Point3d.Origin, from);
        }

        [Merit(Merit.Plausible)]
        [Explanation("Creates a line representation of the referenced Rhino curve object, if it is linear.")]
        public static void Convert(System.Guid from, out Line to)
        {
            foreach (var doc in RhinoDoc.OpenDocuments())
            {
                var obj = doc.Objects.FindId(from);
                if (obj is not null)
                {
                    // Calls IsLinear with its default tolerance, not LinearTolerance. The line
                    // keeps only the curve's end points.
                    if (obj.Geometry is Curve curve && curve.IsLinear())
                        to = new Line(curve.PointAtStart, curve.PointAtEnd);
                    else
                        throw new ConversionException(typeof(System.Guid), typeof(Line), "The object with the matching ID is not a linear curve object.");

                    return;
                }
            }

            throw new ConversionException(typeof(System.Guid), typeof(Line), "No object with a matching ID could be found in any of the open documents.");
        }

        /// <summary>
        /// Fits a line through the points and trims it to the span of their projections. An empty
        /// set throws, and a single point gives a zero-length line.
        /// </summary>
        public static Line FitLine(IEnumerable<Point3d> points)
        {
            var pointSet = points.ToArrayUnsafe();
            if (pointSet.Length == 0)
                throw new ArgumentException("At least a single point is required for line fitting.");

            if (pointSet.Length == 1)
                return new Line(pointSet[0], pointSet[0]);

            if (!Line.TryFitLineToPoints(pointSet, out Line line))
            {
                // Don't bother to fail and just take the first point. We're probably dealing with a nearly-single point.
                return new Line(pointSet[0], pointSet[0]);
            }

            var minT = new MinimumSearch<double>();
            var maxT = new MaximumSearch<double>();

            // Each point is projected onto the infinite fitted line. The parameters gathered by
            // minT and maxT set where the returned segment starts and ends.
            foreach (var point in pointSet)
            {
                var t = line.ClosestParameter(point);
                minT.Consider(t, t);
                maxT.Consider(t, t);
            }

            return new Line(line.PointAt((double)minT), line.PointAt((double)maxT));
        }

        [Merit(Merit.Direct)]
        [Explanation("Converts polylines which trace a single straight path into lines.")]
        public static void Convert(Polyline from, out Line to)
        {
            if (TryGetLine(from, out to))
                return;

            throw CustomError(typeof(Polyline), typeof(Line), "Only polylines which trace a single straight path can be converted into lines.");
        }

        [Merit(Merit.Direct)]
        [Explanation("Converts linear curves into lines.")]
        public static void Convert(Curve from, out Line to)
        {
            if (from.IsLinear(LinearTolerance))
                to = new Line(from.PointAtStart, from.PointAtEnd);
            else
                throw CustomError(typeof(Curve), typeof(Line), "Only linear curves can be converted into lines.");
        }

        private static bool TryGetLine(Polyline polyline, out Line line)
        {
            line = default;
            if (polyline.Count < 2)
                return false;

            var unitTangent = polyline.First;
            var totalTangent = polyline.Last - unitTangent;
            var lineLength2 = totalTangent.SquareLength;

            // Coincident first and last points, as in a closed polyline, give no direction, so the
            // polyline is rejected instead of being divided by a near-zero length.
            if (lineLength2 < 1.0e-12)
                return false;

            var tPrev = 0.0;
            for (int i = 1; i < polyline.Count - 1; i++)
            {
                // t is the vertex's projection onto the chord as a fraction of its length. For
                // (0,0,0), (1,0,0), (3,0,0), (4,0,0), the chord (4,0,0) has squared length 16,
                // giving t = 0.25 and then 0.75. A later vertex at (2,0,0) would give 0.5 and fail
                // the order test.
                var t = ((polyline[i] - unitTangent) * totalTangent) / lineLength2;
                // Out-of-sequence traversal in lining?
                if (t < tPrev || t > 1.0)
                    return false;

                // The point at fraction t along the chord must lie within LinearTolerance of the
                // actual vertex.
                if ((unitTangent + totalTangent * t).DistanceTo(polyline[i]) > LinearTolerance)
                    return false;

                tPrev = t;
            }

            line = new Line(unitTangent, polyline.Last);
            return true;
        }
    }
}
