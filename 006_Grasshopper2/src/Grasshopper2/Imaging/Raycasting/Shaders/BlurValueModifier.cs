/*
 * Blurs a value field by evaluating the wrapped basis shader at a randomly jittered position. Two
 * draws from a fixed-seed Mersenne Twister are reshaped by OffsetCurve, recentred to -1..1 and
 * scaled by the two radii, which gives a rectangular jitter. For a nonzero angle that jitter is
 * rotated. Each call consumes two numbers from the shared generator, so results depend on call
 * order.
 */
using System;

using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class BlurValueModifier : ValueShaderModifier
{
   private readonly double _radius0;
   private readonly double _radius1;
   private readonly double _angle;
   private readonly Random _random;

   /// <summary>
   /// A natural cubic spline through six points that maps 0 to 0 and 1 to 1; the colour blur shader
   /// reuses it for its radial distance.
   /// </summary>
   internal static readonly IInterpolation OffsetCurve = CubicSpline
      .InterpolateNatural
      (
         [   0.0000, 0.0471, 0.0717, 0.9377, 0.9667, 1.0000],
         [   0.0000, 0.1134, 0.1408, 0.7925, 0.8471, 1.0000]
      );

   public BlurValueModifier(ValueShader basisShader, double radius0, double radius1, Angle angle) : base(basisShader)
   {
      _radius0 = radius0;
      _radius1 = radius1;
      _angle = angle.Radians;
      _random = new MathNet.Numerics.Random.MersenneTwister(1, true);
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      double inclination = OffsetCurve.Interpolate(_random.NextDouble());
      double azimuth = OffsetCurve.Interpolate(_random.NextDouble());

      // Example: a curve output of 0.75 with radius0 4 gives u = (0.75 - 0.5) * 2 * 4 = 2.
      double u = (inclination - 0.5) * 2.0 * _radius0;
      double v = (azimuth - 0.5) * 2.0 * _radius1;

      double u_u = u;
      double u_v = 0.0;
      double v_u = 0.0;
      double v_v = v;

      if (!_angle.Equals(0.0))
      {
         u_u = u * Math.Cos(_angle);
         u_v = u * Math.Sin(_angle);

         v_u = v * Math.Cos(_angle + Maths.HalfPi);
         v_v = v * Math.Sin(_angle + Maths.HalfPi);
      }

      double offsetX = u_u + v_u;
      double offsetY = u_v + v_v;

      return _basis.ValueAt(ray.Nudge(offsetX, offsetY), stack);
   }
}
