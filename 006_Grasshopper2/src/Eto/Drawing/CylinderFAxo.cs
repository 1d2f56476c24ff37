using System;
using System.Runtime.InteropServices;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
    /// <summary>
    /// Formlike solid cylinder in axonometric (i. e. vertical) projection.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CylinderFAxo
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CylinderFAxo"/> struct.
        /// </summary>
        /// <param name="shortening">
        /// Shortening of the upper and lower surfaces of the cylinder in terms of a value quotient to a maximum height of <paramref name="bounds"/>.
        /// Clipped to <c>[0, 1]</c>.
        /// </param>
        public CylinderFAxo(RectangleF bounds, float shortening)
        {
            // Normalising first gives a non-negative width and height, which the ratio below
            // needs.
            bounds.Normalize();
            Bounds = bounds;

            // An empty rectangle would make Height / Width divide by zero, so both faces collapse
            // to the bounds.
            if (Bounds.IsEmpty)
            {
                FaceUpper = bounds;
                FaceLower = bounds;
                Shortening = 0;
                return;
            }

            // Shortening may not exceed height over width, so the two faces fit inside the bounds:
            // a 100 wide, 40 high box allows at most 0.4.
            var maxShortening = bounds.Height / bounds.Width;
            maxShortening = maxShortening.Clip(0.0f, 1.0f);

            shortening = shortening.Clip(0.0f, 1.0f);

            Shortening = Math.Min(maxShortening, shortening);

            // Face height is width times shortening: width 100 at 0.3 gives faces 30 high.
            var elliptic = bounds.Width * Shortening;

            // The upper face sits at the top of the bounds and the lower face ends at the bottom.
            FaceUpper = new RectangleF(Bounds.Left, Bounds.Top, bounds.Width, elliptic);
            FaceLower = new RectangleF(Bounds.Left, Bounds.Bottom - elliptic, bounds.Width, elliptic);
        }

        /// <value>
        /// A rectangle surrounding both upper and lower surfaces.
        /// </value>
        public RectangleF Bounds { get; }

        /// <value>
        /// Shortening of the upper and lower surfaces of the cylinder in terms of a value quotient to a maximum height of <see cref="Bounds"/>.
        /// </value>
        public float Shortening { get; }
        /// <value>
        /// The upper surface of the cylinder.
        /// </value>
        public RectangleF FaceUpper { get; }

        /// <value>
        /// The lower surface of the cylinder.
        /// </value>
        public RectangleF FaceLower { get; }
        /// <value>
        /// The axis line of the cylinder in its upper surface. Axes of the upper and lower surface are parallel.
        /// </value>
        public PointF AxisUpper => FaceUpper.Center;

        /// <value>
        /// The axis line of the cylinder in its lower surface. Axes of the upper and lower surface are parallel.
        /// </value>
        public PointF AxisLower => FaceLower.Center;

        /// <value>
        /// The radius of the cylinder.
        /// </value>
        public float Radius => 0.5f * Bounds.Width;

        /// <value>
        /// Distance between the upper surface and lower surface of the cylinder as measured along its axis.
        /// </value>
        public float Height => FaceLower.Y - FaceUpper.Y;

        /// <param name="angle">Angle from the horizontal (measured in CCW).</param>
        /// <param name="radius">Radius in terms of a value quotient to a radius of the cylinder.</param>
        /// <param name="elevation">
        /// Elevation of the <see cref="PointF"/> in terms of a value quotient to the <see cref="Height"/> of the cylinder.
        /// The value <c>0</c> produces a point at the lower surface, <c>1</c> - at the upper one, and so on.
        /// </param>
        /// <returns><see cref="PointF"/> on the surface of the cylinder.</returns>
        public PointF PointAt(float angle, float radius, float elevation)
        {
            // The angle is taken in radians here, unlike the degree-based PointAt of CircleF.
            var x = radius * Radius * (float)Math.Cos(angle);

            var y = radius * Radius * (float)Math.Sin(angle);
            // Flattening y by Shortening turns the circle into the ellipse of the face.
            y *= Shortening;
            y += elevation * Height;

            var pt = AxisLower;
            pt.X += x;
            // Screen y grows downward, so upward offsets are subtracted from the lower axis point.
            pt.Y -= y;

            return pt;
        }
    }
}
