/*
 * Builds a field from the shortest distance between the ray and a set of line segments. The
 * segments are given directly or built as an open polyline from consecutive vertices. The minimum
 * squared distance over all segments is rooted, divided by scale and passed through the
 * progression mapping. A scale whose magnitude is below 1e-32 makes the field a constant 0.5.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// Computes a closest distance to a series of segments.
/// </summary>
public sealed class GradientSegments : ValueShader
{
   private readonly bool _zero;
   private readonly float _factor;
   private readonly LineF[] _lines;
   private readonly Progression _mapping;

   public GradientSegments(float scale, Progression mapping, params PointF[] vertices)
      : this(scale, mapping, VerticesToSegments(vertices))
   {
   }

   public GradientSegments(float scale, Progression mapping, params LineF [] segments)
   {
      _zero = System.Math.Abs(scale) < 1e-32;

      if (_zero)
      {
         _factor = 0.5F;
      }
      else
      {
         _factor = 1.0F / scale;
      }

      _mapping = mapping;
      _lines = segments.Duplicate();
   }

   private static LineF[] VerticesToSegments(PointF [] vertices)
   {
      // Fewer than two vertices produce an empty array. n vertices give n - 1 segments joining
      // neighbours, and the last vertex is not joined back to the first.
      LineF [] result = new LineF[Math.Max(vertices.Length - 1, 0)];

      for (int i = 0; i < vertices.Length - 1; i++)
      {
         result[i] = new LineF(vertices[i], vertices[i + 1]);
      }

      return result;
   }

   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      if (_zero) return 0.5F;

      var point = new PointF((float) ray.X, (float) ray.Y);
      // With no segments the loop never runs and float.MaxValue remains, so the distance before
      // scaling is about 1.8e19.
      float squaredDistance = float.MaxValue;
      for (int i = 0; i < _lines.Length; i++)
      {
         float param = _lines[i].ClosestParameter(point, true);
         PointF closest = _lines[i].PointAt(param);
         // Comparing squared distances avoids a square root per segment; only the minimum is
         // rooted after the loop.
         float sqDist = ((closest.X - point.X) * (closest.X - point.X)) + ((closest.Y - point.Y) * (closest.Y - point.Y));
         squaredDistance = Math.Min(squaredDistance, sqDist);
      }

      float dist = (float) Math.Sqrt(squaredDistance);

      dist *= _factor;
      switch (_mapping)
      {
         case Progression.Clip:   dist = dist.Clip (0.0F, 1.0F); break;
         case Progression.Repeat: dist = Maths.Wrap(dist, 0.0F, 1.0F); break;
         case Progression.Flip:   dist = Flip(dist, 1.0F);    break;
         case Progression.None:   break;
         default: throw new ArgumentOutOfRangeException();
      }

      return dist;
   }
}
