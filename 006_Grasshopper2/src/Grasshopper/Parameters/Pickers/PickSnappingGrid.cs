using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Primitives;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Pickers
{
    /// <summary>
    /// Represents a snapping grid that exists in 3D space.
    /// </summary>
    public abstract class SnapGrid
    {
        /// <summary>
        /// Gets the point on the grid that is closest to the input point.
        /// </summary>
        /// <param name="point">Input point.</param>
        /// <returns>Output point.</returns>
        public abstract Point3d ProjectToSpace(Point3d point);

        /// <summary>
        /// Gets the smallest subdivision on the grid that is closest to the input point.
        /// </summary>
        /// <param name="point">Input point.</param>
        /// <returns>Output point.</returns>
        public abstract Point3d ProjectToVertex(Point3d point);

        /// <summary>
        /// Draw this grid in the Rhino viewport.
        /// </summary>
        /// <param name="viewport">Active viewport.</param>
        /// <param name="display">Active display pipeline.</param>
        /// <param name="colour">Colour of grid.</param>
        /// <param name="thickness">Thickness of grid lines.</param>
        public abstract void Draw(RhinoViewport viewport, DisplayPipeline display, System.Drawing.Color colour, int thickness);
    }

    /// <summary>
    /// Represents a snapping grid that lives on a given plane.
    /// </summary>
    public abstract class SnapGridPlanar : SnapGrid
    {
        /// <summary>
        /// Gets the underlying plane for this SnapGridPlanar.
        /// </summary>
        public Plane Plane { get; }

        /// <summary>
        /// Creates a new SnapGridPlanar.
        /// </summary>
        /// <param name="plane">Underlying plane.</param>
        protected SnapGridPlanar(Plane plane) { Plane = plane; }

        /// <summary>
        /// Gets the point on the grid that is closest to the input point. In 2D space, this
        /// calculation is always a plane-point interesection.
        /// </summary>
        /// <param name="point">Input point.</param>
        /// <returns>Output point.</returns>
        public override Point3d ProjectToSpace(Point3d point)
        {
            return Plane.ClosestPoint(point);
        }

        /// <summary>
        /// Gets the smallest subdivision on the grid that is closest to the input point.
        /// </summary>
        /// <param name="point">Input point.</param>
        /// <returns>Output point.</returns>
        public override Point3d ProjectToVertex(Point3d point)
        {
            // The point is first mapped into plane coordinates so subclasses only need to snap in
            // 2D; the snapped coordinates are then mapped back to world space.
            Plane.ClosestParameter(point, out double parameterX, out double parameterY);
            Point2d reference = ProjectToVertex(parameterX, parameterY);
            return Plane.PointAt(reference.X, reference.Y);
        }

        /// <summary>
        /// Gets the point in UV space that is the closest subdivision to the input coordinates.
        /// </summary>
        /// <param name="x">u-coordinate</param>
        /// <param name="y">v-coordinate</param>
        /// <returns>Closest subdivision in UV space.</returns>
        protected abstract Point2d ProjectToVertex(double x, double y);

    }
}
