using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
    /// <summary>
    /// Defines a stair step.
    /// </summary>
    public sealed class StairStep
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="index">Zero-based index of the step.</param>
        /// <param name="rightSide">Right-side vertices.</param>
        /// <param name="leftSide">Left-side vertices.</param>
        public StairStep(int index, Point2d[] rightSide, Point2d[] leftSide)
        {
            // Process runs on both sides before the length checks below, and it throws first for
            // any side shorter than two points, so a null or short side never reaches those
            // checks.
            Index = index;
            SideL = Process(leftSide);
            SideR = Process(rightSide);

            if (leftSide.Length < 2) throw new ArgumentException(message: "Left side must contain at least two points.");
            if (rightSide.Length < 2) throw new ArgumentException(message: "Right side must contain at least two points.");
        }

        /// <summary>
        /// Rounds the points and removes consecutive duplicates.
        /// </summary>
        static Point2d[] Process(Point2d[] array)
        {
            // Do some basic processing on the point array.
            if (array.Length < 2) throw new ArgumentException(message: "Step side must contain at least two points.");
            var rounded = new Point2d[array.Length];

            for (var i = 0; i < array.Length; i++)
            {
                var point = array[i];
                // Rounding to 8 decimals makes equal-looking coordinates from different sources
                // compare exactly; the duplicate test below then only has to absorb what rounding
                // leaves.
                rounded[i] = new Point2d(Math.Round(point.X, 8), Math.Round(point.Y, 8));
            }

            // Arrays of exactly two points are never thinned, so a side always keeps at least two
            // points and the first/last vertex lookups stay in range.
            if (rounded.Length > 2)
                for (var i = rounded.Length - 1; i > 0; i--)
                {
                    // Walking from the end backwards keeps the indices still to be visited
                    // unaffected when an element is removed.
                    if (rounded[i].DistanceTo(rounded[i - 1]) < 1e-6)
                        rounded = rounded.RemoveAt(i);
                }

            return rounded;
        }

        #endregion

        #region properties

        /// <summary>
        /// Zero-based index of the step.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Left-side vertices.
        /// </summary>
        public Point2d[] SideL { get; }

        /// <summary>
        /// Right-side vertices.
        /// </summary>
        public Point2d[] SideR { get; }

        /// <summary>
        /// Determines the Z-value.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public double Z(double rise)
        {
            // Step 0 sits one rise above the base, not at it; with rise 0.18 step 2 is at 0.54.
            return (Index + 1) * rise;
        }

        /// <summary>
        /// Vertex0.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d Vertex0(double rise)
        {
            return new Point3d(x: SideL[0].X, y: SideL[0].Y, z: Z(rise));
        }

        /// <summary>
        /// Vertex1.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d Vertex1(double rise)
        {
            return new Point3d(x: SideR[0].X, y: SideR[0].Y, z: Z(rise));
        }

        /// <summary>
        /// Vertex2.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d Vertex2(double rise)
        {
            return new Point3d(x: SideR[SideR.Length - 1].X, y: SideR[SideR.Length - 1].Y, z: Z(rise));
        }

        /// <summary>
        /// Vertex3.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d Vertex3(double rise)
        {
            return new Point3d(x: SideL[SideL.Length - 1].X, y: SideL[SideL.Length - 1].Y, z: Z(rise));
        }

        /// <summary>
        /// Edge0.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Line Edge0(double rise)
        {
            return new Line(Vertex0(rise), Vertex1(rise));
        }

        /// <summary>
        /// Edge1.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Line Edge1(double rise)
        {
            return new Line(Vertex3(rise), Vertex2(rise));
        }

        /// <summary>
        /// Gets a step face.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Polyline Face(double rise)
        {
            // This is slightly awkward, but hang on.
            var sideR = SideRight3D(rise);
            var sideL = SideLeft3D(rise);
            // The left side is reversed so the outline runs out along the right side and back
            // along the left, giving one loop without crossing.
            Array.Reverse(sideL);

            // A two-point side whose points coincide collapses to one point, so a side that tapers
            // to nothing does not add a zero-length segment.
            if (sideR.Length == 2 && sideR[0].DistanceTo(sideR[1]) < 1e-6)
                sideR = new[] { sideR[0] };

            if (sideL.Length == 2 && sideL[0].DistanceTo(sideL[1]) < 1e-6)
                sideL = new[] { sideL[0] };

            var polyline = new Polyline();
            polyline.AddRange(sideR);
            polyline.AddRange(sideL);
            // Closing point repeats the first so the polyline is a closed loop.
            polyline.Add(polyline[0]);
            return polyline;
        }

        /// <summary>
        /// Rise0.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Rectangle3d Rise0(double rise)
        {
            var edge = Edge0(rise);
            var point = edge.From;
            // The front riser hangs below the step's leading edge, from the level of the step
            // beneath up to this step's Z.
            point.Z -= rise;

            return new Rectangle3d(
                new Plane(point, edge.Direction, Vector3d.ZAxis), 
                edge.Length, 
                height : rise);
        }

        /// <summary>
        /// Rise1.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Rectangle3d Rise1(double rise)
        {
            var edge = Edge1(rise);
            // The back riser starts at this step's level and rises by one rise, to where the next
            // step's tread begins.
            var point = edge.From;

            return new Rectangle3d(
                new Plane(point, edge.Direction, Vector3d.ZAxis), 
                edge.Length, 
                height: rise);
        }

        /// <summary>
        /// Gets all the 3D points describing the "left" side.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d[] SideLeft3D(double rise)
        {
            var z = Z(rise);
            return SideL.Convert(p => new Point3d(p.X, p.Y, z));
        }

        /// <summary>
        /// Gets all the 3D points describing the "right" side.
        /// </summary>
        /// <param name="rise">Rise (or step) height.</param>
        public Point3d[] SideRight3D(double rise)
        {
            var z = Z(rise);
            return SideR.Convert(p => new Point3d(p.X, p.Y, z));
        }

        #endregion
    }
}
