/*
 * Fills a triangle with a colour blended from its three corner colours using barycentric weights.
 * The constructor stores corner A as the anchor, the edge vectors to B and C and their dot
 * products, and the reciprocal of the Gram determinant. Barycentric solves for the weights of any
 * point, clamps negative weights to zero and renormalises, so points outside the triangle still
 * get weights summing to 1. The blended colour is then composited over the sample that continues
 * behind the ray.
 */
using System;

using Rhino.Geometry;

using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class InterpolateTriangularShader : ColourShader
{
   private readonly double _anchorX;
   private readonly double _anchorY;
   private readonly double _abX;
   private readonly double _abY;
   private readonly double _acX;
   private readonly double _acY;
   private readonly double _d00;
   private readonly double _d01;
   private readonly double _d11;
   private readonly double _factor;
   private readonly Color _colourA;
   private readonly Color _colourB;
   private readonly Color _colourC;

   public InterpolateTriangularShader(Point2d pointA, Point2d pointB, Point2d pointC, Color colourA, Color colourB, Color colourC)
   {
      _colourA = colourA;
      _colourB = colourB;
      _colourC = colourC;

      _anchorX = pointA.X;
      _anchorY = pointA.Y;

      _abX = pointB.X - pointA.X;
      _abY = pointB.Y - pointA.Y;
      _acX = pointC.X - pointA.X;
      _acY = pointC.Y - pointA.Y;

      _d00 = Dot(_abX, _abY, _abX, _abY);
      _d01 = Dot(_abX, _abY, _acX, _acY);
      _d11 = Dot(_acX, _acY, _acX, _acY);

      // The determinant is zero exactly when the three points are collinear or coincide.
      double denom = _d00 * _d11 - _d01 * _d01;

      // A zero determinant gets a tiny factor, so v and w collapse to nearly 0 and the colour
      // falls back to colourA. A tiny nonzero determinant is capped at ±1e128 to keep the weights
      // finite.
      if (denom.Equals(0.0))
      {
         _factor = 1e-128;
      }
      else if (Math.Abs(denom) < 1e-128)
      {
         _factor = 1e128 * Math.Sign(denom);
      }
      else
      {
         _factor = 1.0 / denom;
      }
   }

   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      Barycentric(ray.X, ray.Y, out double u, out double v, out double w);

      double r = u * _colourA.R + v * _colourB.R + w * _colourC.R;
      double g = u * _colourA.G + v * _colourB.G + w * _colourC.G;
      double b = u * _colourA.B + v * _colourB.B + w * _colourC.B;
      double a = u * _colourA.A + v * _colourB.A + w * _colourC.A;

      var result = new Color((float) r, (float) g, (float) b, (float) a);

      // When alpha is at or below 1, the blended colour is laid over whatever the ray continues
      // into.
      if (result.A <= 1.0F)
      {
         result = stack.ContinueAndSample(ray).Composite(result);
      }

      return result;
   }

   private static double Dot(double x0, double y0, double x1, double y1)
   {
      return x0 * x1 + y0 * y1;
   }

   private void Barycentric(double x, double y, out double u, out double v, out double w)
   {
      x -= _anchorX;
      y -= _anchorY;

      double d20 = Dot(x, y, _abX, _abY);
      double d21 = Dot(x, y, _acX, _acY);

      // Example: A(0,0), B(1,0) and C(0,1) give d00 1, d01 0 and d11 1. The point (0.25,0.5) then
      // yields v 0.25, w 0.5 and u 0.25.
      v = (_d11 * d20 - _d01 * d21) * _factor;
      w = (_d00 * d21 - _d01 * d20) * _factor;
      u = 1.0 - v - w;

      // The three weights summed to 1 before clamping, so at least one stays positive and the sum
      // used below is never zero.
      if (u < 0.0) u = 0.0;
      if (v < 0.0) v = 0.0;
      if (w < 0.0) w = 0.0;

      // Example: the point (1,1) gives v 1, w 1 and u -1. Clamping u to 0 leaves a sum of 2, so v
      // and w each become 0.5.
      double recip = 1.0 / (u + v + w);
      u *= recip;
      v *= recip;
      w *= recip;
   }
}
