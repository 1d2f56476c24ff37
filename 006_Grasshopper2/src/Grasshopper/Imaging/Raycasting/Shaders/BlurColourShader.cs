/*
 * Blurs whatever lies beneath in the object stack by sampling it at two points mirrored about the
 * ray and averaging the two colours. The offset is a random vector inside an ellipse with
 * semi-axes _radius0 and _radius1, rotated by _angle, and its length fraction is reshaped by the
 * offset curve shared with BlurValueModifier.
 */
using System;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using MathNet.Numerics.Random;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class BlurColourShader : ColourShader
    {
        private readonly double _radius0;
        private readonly double _radius1;
        private readonly double _angle;
        private readonly Random _random;

        /// <inheritdoc />
        public BlurColourShader(double radius0, double radius1, Angle angle)
        {
            _radius0 = radius0;
            _radius1 = radius1;
            _angle = angle.Radians;
            // Seed 1 makes the random offsets repeat identically for each new shader; the second
            // argument requests MathNet's thread-safe generator.
            _random = new MersenneTwister(1, true);
        }

        /// <inheritdoc />
        public override Eto.Drawing.Color ColourAt(Ray ray, IObjectStack stack)
        {
            double s = _random.NextDouble() * Maths.TAU;
            double f = BlurValueModifier.OffsetCurve.Interpolate(_random.NextDouble());
            double x = f * Math.Cos(s) * _radius0;
            double y = f * Math.Sin(s) * _radius1;
            double tx = x, ty = 0.0;
            double rx = 0.0, ry = y;
            // With zero angle the trig calls are skipped; otherwise x is turned by _angle and y by
            // _angle plus a quarter turn.
            if (!_angle.Equals(0.0)) {
                tx = x * Math.Cos(_angle);
                ty = x * Math.Sin(_angle);
                rx = y * Math.Cos(_angle + Maths.PI_OVER_TWO);
                ry = y * Math.Sin(_angle + Maths.PI_OVER_TWO);
            }
            double nx = tx + rx;
            double ny = ty + ry;
            // Sampling at the offset and at its negation keeps the blur centred on the ray.
            var c1 = stack.Sample(ray.NudgeAndContinue(nx, ny));
            var c2 = stack.Sample(ray.NudgeAndContinue(-nx, -ny));
            return c1.MoveTo(c2, 0.5f, true);
        }
    }
}
