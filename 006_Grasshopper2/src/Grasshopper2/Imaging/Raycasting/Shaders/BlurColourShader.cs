/*
 * Blurs whatever lies behind the ray by sampling the object stack at two points mirrored about it
 * and averaging them. Each call draws a random azimuth and a radial distance shaped by
 * BlurValueModifier.OffsetCurve from one seeded generator held by the instance. The offset is
 * scaled into an ellipse with semi-axes radius0 and radius1 and, for a nonzero angle, rotated.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class BlurColourShader : ColourShader
{
   private readonly double _radius0;
   private readonly double _radius1;
   private readonly double _angle;
   private readonly System.Random _random;

   public BlurColourShader(double radius0, double radius1, Angle angle)
   {
      _radius0 = radius0;
      _radius1 = radius1;
      _angle = angle.Radians;
      // A fixed seed of 1 means every instance produces the same sequence of offsets.
      _random = new MathNet.Numerics.Random.MersenneTwister(1, true);
   }

   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      double azimuth = _random.NextDouble() * Maths.Tau;
      double inclination = BlurValueModifier.OffsetCurve.Interpolate(_random.NextDouble());

      double u = inclination * Math.Cos(azimuth) * _radius0;
      double v = inclination * Math.Sin(azimuth) * _radius1;

      double u_u = u;
      double u_v = 0.0;
      double v_u = 0.0;
      double v_v = v;

      if (!_angle.Equals(0.0))
      {
         u_u = u * Math.Cos(_angle);
         u_v = u * Math.Sin(_angle);

         // Adding a quarter turn keeps the v axis perpendicular to the rotated u axis.
         v_u = v * Math.Cos(_angle + Maths.HalfPi);
         v_v = v * Math.Sin(_angle + Maths.HalfPi);
      }

      double offsetX = u_u + v_u;
      double offsetY = u_v + v_v;

      Color colour0 = stack.Sample(ray.NudgeAndContinue(offsetX, offsetY));
      Color colour1 = stack.Sample(ray.NudgeAndContinue(-offsetX, -offsetY));

      // Sampling at +offset and -offset and mixing them halfway keeps the average centred on the
      // ray.
      return colour0.MoveTo(colour1, 0.5F, true);
   }
}
