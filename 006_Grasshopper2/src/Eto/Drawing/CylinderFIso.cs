using System;
using System.Runtime.InteropServices;

namespace Eto.Drawing
{
    /// <summary>
    /// Formlike solid cylinder in isomeric projection.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CylinderFIso
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CylinderFIso"/> struct.
        /// </summary>
        /// <param name="axis0">The axis line of the cylinder in its first ellipse.</param>
        /// <param name="elevation0">Elevation of the first ellipse.</param>
        /// <param name="axis1">The axis line of the cylinder in its second ellipse.</param>
        /// <param name="elevation1">Elevation of the second ellipse.</param>
        /// <param name="radius">The radius of the cylinder.</param>
        public CylinderFIso(PointF axis0, float elevation0, PointF axis1, float elevation1, float radius)
        {
            Axis0 = axis0;
            Axis1 = axis1;
            Elevation0 = elevation0;
            Elevation1 = elevation1;
            Radius = Math.Abs(radius);
            // This is the direction of the line between the two axis points, in radians.
            var axisAngle = (float)Math.Atan2(axis1.Y - axis0.Y, axis1.X - axis0.X);
            // Converted to degrees and turned a quarter turn, so the ellipses lie across the
            // cylinder axis.
            axisAngle = axisAngle * 57.29578f + 90.0f;
            // The minor radius is half the major, a fixed 2:1 ellipse.
            Face0 = new EllipseF(axis0, radius, radius * 0.5f, axisAngle);
            Face1 = new EllipseF(axis1, radius, radius * 0.5f, axisAngle);
            // The paths exist only to measure ellipse bounds and are disposed when the constructor
            // ends.
            using var path0 = Face0.ToPath();
            using var path1 = Face1.ToPath();
            Bounds = RectangleF.Union(path0.Bounds, path1.Bounds);
        }

        /// <value>
        /// The axis line of the cylinder in its first ellipse. Axes of each ellipse are parallel.
        /// </value>
        public PointF Axis0 { get; }

        /// <value>
        /// The axis line of the cylinder in its second ellipse. Axes of each ellipse are parallel.
        /// </value>
        public PointF Axis1 { get; }

        /// <value>
        /// Elevation of the first ellipse.
        /// </value>
        public float Elevation0 { get; }

        /// <value>
        /// Elevation of the second ellipse.
        /// </value>
        public float Elevation1 { get; }

        /// <value>
        /// The radius of the cylinder.
        /// </value>
        public float Radius { get; }
        /// <value>
        /// The bounding box of the cylinder surfaces.
        /// </value>
        public RectangleF Bounds { get; }
        /// <value>
        /// The first (the one at <see cref="Axis0"/>) surface of the cylinder.
        /// </value>
        public EllipseF Face0 { get; }

        /// <value>
        /// The second (the one at <see cref="Axis1"/>) surface of the cylinder.
        /// </value>
        public EllipseF Face1 { get; }

        /// <value>
        /// Is ellipse defined by <see cref="Axis0"/> visible (meaning it is located at the higher elevation than ellipse defined by <see cref="Axis1"/>)?
        /// </value>
        public bool Face0Visible => Elevation0 > Elevation1;

        /// <value>
        /// Is ellipse defined by <see cref="Axis1"/> visible (meaning it is located at the higher elevation than ellipse defined by <see cref="Axis0"/>)?
        /// </value>
        public bool Face1Visible => Elevation1 > Elevation0;
    }
}
