/*
 * Draws grid lines over a background colour shader by mapping each ray through the negated
 * transform and testing how close it lies to integer coordinates. Lines on every frequency-th
 * index get a wider tolerance. Lines at index 0 use the axis colours instead of the line colour. A
 * matching line multiplies the background colour, and a point on both a vertical and a horizontal
 * line is multiplied twice.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class GridShader : ColourShader
{
   private readonly Transform2D _transform;
   private readonly ColourShader _background;
   private readonly Color _lines;
   private readonly Color _xaxis;
   private readonly Color _yaxis;
   private readonly int _frequency;

   public GridShader(Transform2D transform, ColourShader background, Color lines, int frequency)
      : this(transform, background, lines, lines, lines, frequency)
   {
   }

   public GridShader(Transform2D transform, ColourShader background, Color lines, Color xAxis, Color yAxis, int frequency)
   {
      _transform = -transform;

      _background = background;
      _lines =  lines;
      _xaxis = xAxis;
      _yaxis = yAxis;

      // A negative frequency is raised to 0.
      _frequency = frequency.Clip(0, int.MaxValue);
   }

   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      const float axisTolerance = 0.05F;
      const float lineTolerance = 0.03F;

      _transform.Apply(ray.X, ray.Y, out double x, out double y);
      var rst = new Ray(x, y, ray.Index);

      // Rounding away from zero makes an exact half, such as 2.5, snap to 3 and -2.5 snap to -3.
      int iX = (int) Math.Round(rst.X, MidpointRounding.AwayFromZero);
      int iY = (int) Math.Round(rst.Y, MidpointRounding.AwayFromZero);

      double dX = Math.Abs(iX - rst.X);
      double dY = Math.Abs(iY - rst.Y);

      // Example: with frequency 5, indices 0, 5 and 10 wrap to 0 and use the 0.05 tolerance, while
      // index 3 uses 0.03.
      bool axisX = Maths.Wrap(iX, 0, _frequency) == 0;
      bool axisY = Maths.Wrap(iY, 0, _frequency) == 0;

      var tolerX = axisX ? axisTolerance : lineTolerance;
      var tolerY = axisY ? axisTolerance : lineTolerance;

      bool drawX = dX < tolerX;
      bool drawY = dY < tolerY;

      Color colour = _background.ColourAt(ray, stack);

      if (drawX)
      {
         // A vertical line at x index 0 is the y axis, so it takes the y-axis colour.
         if (iX == 0) colour = colour.Multiply(_yaxis);
         else         colour = colour.Multiply(_lines);
      }

      if (drawY)
      {
         // A horizontal line at y index 0 is the x axis, so it takes the x-axis colour.
         if (iY == 0) colour = colour.Multiply(_xaxis);
         else         colour = colour.Multiply(_lines);
      }

      return colour;
   }
}
