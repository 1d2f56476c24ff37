/*
 * Produces a value from the angle of the ray around a centre point. The angle is offset by the
 * start angle, wrapped into one turn and multiplied by 1/tau, so a full revolution spans 0 to 1.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GradientPolar : ValueShader
{
   private readonly float _angle;
   private readonly PointF _centre;

   public GradientPolar(float x, float y, Angle angle)
      : this(new PointF(x, y), angle)
   {
   }

   public GradientPolar(PointF centre, Angle angle)
   {
      _centre = centre;
      _angle = (float) angle.Radians;
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      double x = ray.X - _centre.X;
      double y = ray.Y - _centre.Y;

      // The exact centre has no direction, so it returns 0 directly instead of depending on the
      // angle offset.
      if (x.Equals(0.0) && y.Equals(0.0)) return 0.0F;

      return (float) (Maths.Wrap(Math.Atan2(y, x) - _angle, 0.0, Maths.Tau) * Maths.RecipTau);
   }
}
