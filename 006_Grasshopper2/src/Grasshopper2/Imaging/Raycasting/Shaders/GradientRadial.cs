/*
 * Produces a value from the distance to a centre, rescaled so that radius0 maps to 0 and radius1
 * maps to 1, then passed through the progression mapping. Equal radii make the whole field a
 * constant 0.5. If radius1 is smaller than radius0, the factor is negative and values rise towards
 * the centre.
 */
using System;

using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GradientRadial : ValueShader
{
   private readonly bool _zero;
   private readonly float _factor;
   private readonly CircleF _circle;
   private readonly Progression _mapping;

   public GradientRadial(float x, float y, float radius0, float radius1, Progression mapping)
      : this(new PointF(x, y), radius0, radius1, mapping)
   {
   }

   public GradientRadial(PointF centre, float radius0, float radius1, Progression mapping)
   {
      _zero = radius0.Equals(radius1);
      _mapping = mapping;

      _circle = new CircleF(centre, radius0);

      if (_zero)
      {
         _factor = 0.5F;
      }
      else
      {
         _factor = 1.0F / (radius1 - radius0);
      }
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      if (_zero) return 0.5F;

      float dx = (float) ray.X - _circle.Centre.X;
      float dy = (float) ray.Y - _circle.Centre.Y;
      float dist = (float) Math.Sqrt(dx * dx + dy * dy);

      // Example: radii 2 and 6 give factor 0.25. A point 5 units away yields (5 - 2) * 0.25 =
      // 0.75, while a point 1 unit away yields -0.25, which Clip raises to 0.
      dist = (dist - _circle.Radius) * _factor;

      switch (_mapping)
      {
         case Progression.Clip:   dist = dist.Clip (0.0F, 1.0F); break;
         case Progression.Repeat: dist = Maths.Wrap(dist, 0.0F, 1.0F); break;
         case Progression.Flip:   dist = Flip(dist, 1.0F);       break;
         case Progression.None:   break;
         default: throw new ArgumentOutOfRangeException();
      }

      return dist;
   }
}
