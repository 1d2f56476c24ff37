/*
 * Sums a falloff function over the distances from the ray to every particle, so values build up
 * where particles cluster. Distances for which the function returns NaN contribute nothing to the
 * total.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GradientParticle : ValueShader
{
   private readonly Function _falloff;
   private readonly PointF[] _points;

   public GradientParticle(Function falloff, params PointF[] particles)
   {
      // Both a null array and an empty array throw ArgumentException, not ArgumentNullException.
      if (particles == null || particles.Length == 0)
         throw new ArgumentException("At least a single particle is required.");

      _points = particles.Duplicate();
      _falloff = falloff ?? throw new ArgumentNullException(nameof(falloff));
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      // The total is accumulated in double and cast to float only once at the end.
      double sum = 0.0;
      var point = new PointF((float) ray.X, (float) ray.Y);

      for (int i = 0; i < _points.Length; i++)
      {
         float distance = point.Distance(_points[i]);
         double result = _falloff.Y(distance);

         if (!double.IsNaN(result))
         {
            sum += result;
         }
      }

      return (float) sum;
   }
}
