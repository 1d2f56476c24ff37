/*
 * Produces a value from a point's closest-point parameter along the axis from point0 to point1.
 * The parameter then goes through the progression mapping. A zero-length axis makes the field a
 * constant 0.5 and skips the projection.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GradientLinear : ValueShader
{
   private readonly LineF _axis;
   private readonly bool _zero;
   private readonly Progression _mapping;

   public GradientLinear(float x0, float y0, float x1, float y1, Progression mapping)
      : this(new PointF(x0, y0), new PointF(x1, y1), mapping)
   {
   }

   public GradientLinear(PointF point0, PointF point1, Progression mapping)
   {
      _mapping = mapping;
      _axis = new LineF(point0, point1);
      _zero = _axis.IsZero;
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      if (_zero) return 0.5F;

      // The raw parameter is not confined here. The mapping below decides how values beyond the
      // axis ends are treated, and None returns them unchanged.
      float parameter = _axis.ClosestParameter(new PointF((float) ray.X, (float) ray.Y), false);

      switch (_mapping)
      {
         case Progression.Clip:   parameter = parameter.Clip (0.0F, 1.0F); break;
         case Progression.Repeat: parameter = Maths.Wrap(parameter, 0.0F, 1.0F); break;
         case Progression.Flip:   parameter = Flip(parameter, 1.0F);       break;
         case Progression.None:   break;
         // Any Progression value other than the four handled ones throws on every call, not at
         // construction.
         default: throw new ArgumentOutOfRangeException();
      }

      return parameter;
   }
}
