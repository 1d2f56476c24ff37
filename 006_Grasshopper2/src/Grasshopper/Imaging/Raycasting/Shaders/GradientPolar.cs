/*
 * Maps the direction from a centre point to the ray into a value from 0 to 1: the polar angle,
 * measured from the start angle and wrapped into one full turn, is divided by TAU.
 */
using System;
using Grasshopper.Types.Numeric;
using Eto.Drawing;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientPolar : ValueShader
    {
        private readonly float _angle;
        private readonly PointF _centre;

        /// <inheritdoc />
        public GradientPolar(float x, float y, Angle angle)
            : this(new PointF(x, y), angle)
        {
        }

        /// <inheritdoc />
        public GradientPolar(PointF centre, Angle angle)
        {
            _centre = centre;
            _angle = (float)angle.Radians;
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            double dx = ray.X - _centre.X;
            double dy = ray.Y - _centre.Y;
            // Direction is undefined at the centre itself, so exactly that point returns 0.
            if (dx.Equals(0.0) && dy.Equals(0.0)) {
                return 0.0f;
            }
            double a = Math.Atan2(dy, dx); // [-PI, +PI], E -> N -> W -> S
            // Example: with _angle 0, a ray straight below the centre gives atan2 = -PI/2, which
            // wraps to 3PI/2 and yields 0.75.
            double angle = Maths.Wrap(a - _angle, 0.0, Maths.TAU) * Maths.TAU_INVERSE;
            return (float)angle;
        }
    }
}
