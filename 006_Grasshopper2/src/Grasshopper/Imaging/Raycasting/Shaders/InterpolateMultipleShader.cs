/*
 * Blends several colour shaders, each anchored at a point, by weighting each one's colour with a
 * falloff function of the ray's distance to that point. The three convenience constructors all
 * lead into the last one, which checks for nulls and equal lengths and stores copies of the
 * arrays. ColourAt sums the weighted channels, divides by the total weight and clips each channel
 * to 0..1. When no weight is gathered it samples the object stack instead.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions;
using System;
using System.Linq;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class InterpolateMultipleShader : ColourShader
  {
    private readonly PointF[] _points;
    private readonly ColourShader[] _colours;
    private readonly Function[] _falloffs;

    /// <summary>
    /// One falloff is repeated once per point. points.Length is read here, before the main
    /// constructor's checks run.
    /// </summary>
    public InterpolateMultipleShader(PointF[] points, Color[] colours, Function falloff)
      : this(points, ToColourShaderArray(colours), ArrayEx.Create(falloff, points.Length))
    {
    }

    public InterpolateMultipleShader(PointF[] points, ColourShader[] colours, Function falloff)
      : this(points, colours, ArrayEx.Create(falloff, points.Length))
    {
    }

    public InterpolateMultipleShader(PointF[] points, Color[] colours, Function[] falloffs)
      : this(points, ToColourShaderArray(colours), falloffs)
    {
    }

    public InterpolateMultipleShader(PointF[] points, ColourShader[] colours, Function[] falloffs)
    {
      if (points == null) throw new ArgumentNullException(nameof(points));
      if (colours == null) throw new ArgumentNullException(nameof(colours));
      if (falloffs == null) throw new ArgumentNullException(nameof(falloffs));

      if (points.Length == 0)
        throw new ArgumentException("At least one point is required.");
      if (points.Length != colours.Length)
        throw new ArgumentException("An equal amount of points and colours is required.");
      if (points.Length != falloffs.Length)
        throw new ArgumentException("An equal amount of points and falloffs is required.");

      _points = points.Duplicate();
      _colours = colours.Duplicate();
      _falloffs = falloffs.Duplicate();

      // Every falloff must be non-null, because ColourAt calls each one for every ray.
      if (_falloffs.Any(eq => eq == null))
        throw new ArgumentException("Null falloff equations are not allowed.");
    }


    /// <remarks>
    /// This method exists to make the code (above) easier to read.
    /// </remarks>
    private static ColourShader[] ToColourShaderArray(Color[] colours)
    {
      var array = new ColourShader[colours.Length];
      for (var i = 0; i < colours.Length; i++)
      {
        // The assignment relies on an implicit conversion from Color to ColourShader.
        array[i] = colours[i];
      }
      return array;
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      var redSum = 0f;
      var greenSum = 0f;
      var blueSum = 0f;
      var alphaSum = 0f;
      var weightSum = 0f;
      var point = new PointF((float)ray.X, (float)ray.Y);

      for (var i = 0; i < _points.Length; i++)
      {
        var distance = point.Distance(_points[i]);
        var falloff = _falloffs[i].Y(distance);
        // A NaN falloff drops that point from the blend entirely, and its colour shader is not
        // sampled.
        if (double.IsNaN(falloff))
          continue;

        var colour = _colours[i].ColourAt(ray, stack);
        var weight = (float)falloff;
        weightSum += weight;
        redSum += weight * colour.R;
        greenSum += weight * colour.G;
        blueSum += weight * colour.B;
        alphaSum += weight * colour.A;
      } // Exit: processed all p, f and c. 

      // If no vertex information was obtained (e.g. all falloff equations returned NaN), then just sample the object stack.
      if (weightSum.Equals(0f))
        return stack.ContinueAndSample(ray);

      // Worked example: weights 1 and 3 on red channels 0.2 and 0.6 give (0.2 + 1.8) / 4 = 0.5.
      // Taking the reciprocal once replaces four divisions with multiplications. Clipping keeps
      // each channel in 0..1 whatever weights the falloffs return.
      weightSum = 1 / weightSum;
      redSum = (redSum * weightSum).Clip(0, 1);
      greenSum = (greenSum * weightSum).Clip(0, 1);
      blueSum = (blueSum * weightSum).Clip(0, 1);
      alphaSum = (alphaSum * weightSum).Clip(0, 1);
      return new Color(redSum, greenSum, blueSum, alphaSum);
    }
  }
}
