/*
 * Fits an axonometric cylinder into a rectangle. The width is the diameter, and the top and bottom
 * faces are ellipse bands whose height is the width times Shortening. Shortening is capped by
 * height/width so both faces fit inside the bounds. PointAt maps an angle, a radial fraction and
 * an elevation onto screen coordinates between the lower and upper face centres.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public struct CylinderFAxo
    {
        public CylinderFAxo(RectangleF bounds, float shortening)
        {
            // Normalizing turns negative sizes positive before the rectangle is stored and
            // measured.
            bounds.Normalize();
            Bounds = bounds;

            // Shortening is the ratio of cylinder height to ellipse axis length (also b/a).
            if (Bounds.IsEmpty)
            {
                // An empty rectangle uses the bounds for both faces and Shortening 0, which skips
                // the height/width ratio.
                FaceUpper = bounds;
                FaceLower = bounds;
                Shortening = 0;
                return;
            }

            // Example: 100×40 bounds cap Shortening at 0.4. A requested 0.6 becomes 0.4, the faces
            // are 40 tall, and Height is 0.
            float max = bounds.Height / bounds.Width;
            max = max.Clip(0, 1);

            shortening = shortening.Clip(0, 1);
            Shortening = Math.Min(max, shortening);

            float face = bounds.Width * Shortening;
            FaceUpper = new RectangleF(Bounds.Left, Bounds.Top, bounds.Width, face);
            FaceLower = new RectangleF(Bounds.Left, Bounds.Bottom - face, bounds.Width, face);
        }

        public RectangleF Bounds { get; }

        public float Shortening { get; }

        public RectangleF FaceUpper { get; }

        public RectangleF FaceLower { get; }

        public PointF AxisUpper => FaceUpper.Center;

        public PointF AxisLower => FaceLower.Center;

        public float Radius => 0.5f * Bounds.Width;

        public float Height => FaceLower.Y - FaceUpper.Y;

        /// <summary>
        /// The angle is in radians; radius is a fraction of Radius; elevation 0 lies at the lower
        /// face centre and 1 at the upper one.
        /// </summary>
        public PointF PointAt(float angle, float radius, float elevation)
        {
            // x - y - z axes
            float z = radius * Radius * (float)Math.Cos(angle);
            float y = radius * Radius * (float)Math.Sin(angle);

            // y - -z transform
            y *= Shortening;

            // Z offset
            y += elevation * Height;

            PointF point = AxisLower;
            point.X += z;
            point.Y -= y;
            return point;
        }
    }
}
