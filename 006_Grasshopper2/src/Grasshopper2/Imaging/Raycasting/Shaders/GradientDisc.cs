/*
 * Produces a value from the distance to a circle's boundary, measured inward for points inside and
 * outward for points outside. Either side can be pinned to a fixed value. Otherwise the distance
 * is divided by scale and passed through the progression mapping. A scale whose magnitude is below
 * 1e-32 makes every non-pinned region return 0.5.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GradientDisc : ValueShader
{
   private readonly bool _zero;
   private readonly float _factor;
   private readonly float _interior;
   private readonly float _exterior;
   private readonly bool _constantInterior;
   private readonly bool _constantExterior;
   private readonly CircleF _disc;
   private readonly Progression _mapping;

   public GradientDisc(CircleF disc, float scale, Progression mapping, float? interior = null, float? exterior = null)
   {
      _disc = disc;
      _mapping = mapping;
      _zero = System.Math.Abs(scale) < 1e-32;
      _factor = _zero ? 0.5F : 1.0F / scale;
      _interior = interior ?? 0.0F;
      _exterior = exterior ?? 0.0F;
      // HasValue, not the fallback of 0, decides whether a side is constant, so an explicit 0
      // still short-circuits that side.
      _constantInterior = interior.HasValue;
      _constantExterior = exterior.HasValue;
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      float dist = _disc.Centre.Distance(new PointF((float) ray.X, (float) ray.Y));

      if (dist <= _disc.Radius)
      {
         if (_constantInterior) return _interior;
         dist = _disc.Radius - dist;
      }
      else
      {
         if (_constantExterior) return _exterior;
         dist -= _disc.Radius;
      }

      // This check comes after the constant cases, so a pinned interior or exterior value still
      // wins when the scale is near zero.
      if (_zero) return 0.5F;

      // Example: radius 10, scale 5 and a point 4 units from the centre give (10 - 4) / 5 = 1.2,
      // which Clip turns into 1.
      dist *= _factor;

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
