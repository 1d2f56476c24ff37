using System;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Numeric;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.Random;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    /// <summary>
    /// Modifies an underlying shader by sampling it at randomly offset locations.
    /// </summary>
    public sealed class BlurValueModifier : ValueShaderModifier
    {
        private readonly double _radius0;
        private readonly double _radius1;
        private readonly double _angle;
        private readonly Random _random;

        /// <inheritdoc />
        /// <param name="basisShader">Shader to modify the output of.</param>
        /// <param name="radius0">Distance to sample the underlying shader. This is scaled by the interval <c>[-1,1)</c>.</param>
        /// <param name="radius1">Distance to sample the underlying shader. This is scaled by the interval <c>[-1,1)</c>.</param>
        /// <param name="angle">Angle to sample.</param>
        public BlurValueModifier(ValueShader basisShader, double radius0, double radius1, Angle angle)
            : base(basisShader)
        {
            _radius0 = radius0;
            _radius1 = radius1;
            _angle = angle.Radians;
            // Seeding with 1 makes the offsets deterministic. The random state is shared and
            // advances across calls, so the sample order affects the result.
            _random = new MersenneTwister(1, true);
        }

        /// <summary>
        /// This is a natural cubic spline through fixed knots that maps a uniform [0,1] sample onto
        /// a reshaped [0,1] value. It is also used by BlurColourShader.
        /// </summary>
        internal static readonly IInterpolation OffsetCurve = CubicSpline.InterpolateNatural(new[] { 0.0, 0.0471, 0.0717, 0.9377, 0.9667, 1.0 }, new[] { 0.0, 0.1134, 0.1408, 0.7925, 0.8471, 1.0 });

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            double x = OffsetCurve.Interpolate(_random.NextDouble());
            double y = OffsetCurve.Interpolate(_random.NextDouble());
            // The value is remapped from [0,1] to [-1,1] and scaled. For example, x=0.75 and
            // radius0=4 gives xx=2.
            double xx = (x - 0.5) * 2.0 * _radius0;
            double yy = (y - 0.5) * 2.0 * _radius1;
            double tx = xx, ty = 0.0;
            double rx = 0.0, ry = yy;
            // The rotation is skipped when the angle is exactly zero. In that case xx stays on the
            // x axis and yy on the y axis.
            if (!_angle.Equals(0.0)) {
                tx = xx * Math.Cos(_angle);
                ty = xx * Math.Sin(_angle);
                rx = yy * Math.Cos(_angle + Maths.PI_OVER_TWO);
                ry = yy * Math.Sin(_angle + Maths.PI_OVER_TWO);
            }
            double nx = tx + rx;
            double ny = ty + ry;
            return _basis.ValueAt(ray.Nudge(nx, ny), stack);
        }
    }
}
