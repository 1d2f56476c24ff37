using Grasshopper2.Types.Constraints.Consol;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
    /// <summary>
    ///   A location in a sketch together with a point.
    /// </summary>
    internal readonly struct SketchSnap
    {
        /// <summary>
        /// Only stores the values; the location isn't checked against the point's position.
        /// </summary>
        public SketchSnap(double x, double y, Point point)
        {
            X = x;
            Y = y;
            Point = point;
        }

        public double X { get; }
        public double Y { get; }
        public Point Point { get; }
    }
}
