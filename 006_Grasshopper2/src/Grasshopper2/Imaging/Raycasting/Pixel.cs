/*
 * Accumulates colour samples for one map pixel in a gamma-2.0 ColourMean and caches their average.
 * The average is recomputed only when Colour is read after a plain AddSample. The sample count N
 * also picks the subpixel offset for NextRay, so successive rays visit successive SamplingPattern
 * points. Completed and Consistency are only reset here; the raycasting processes update them.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed class Pixel
  {
    private Color _cachedColour;
    private bool _cacheValid;
    private readonly ColourMean _mean = new ColourMean(ColourMeanMapping.Gamma20);

    public Pixel(int x, int y)
    {
      X = x;
      Y = y;
      Completed = false;
      Consistency = 0;
      _cachedColour = Colors.Transparent;
      // An empty pixel reads as transparent without touching the mean, so the cache can start out
      // valid.
      _cacheValid = true;
    }

    public int X
    {
      get;
    }

    public int Y
    {
      get;
    }

    public int N => _mean.Count;

    public Color Colour
    {
      get
      {
        if (!_cacheValid)
        {
          _cachedColour = _mean.Average;
          _cacheValid = true;
        }

        return _cachedColour;
      }
    }

    public bool Completed
    {
      get;
      set;
    }

    public int Consistency
    {
      get;
      set;
    }

    public Ray NextRay()
    {
      // Return ray hitting next subpixel sample.
      SamplingPattern.GetSampleOffset(N, out double x, out double y);
      return new Ray(X + x, Y + y, int.MaxValue);
    }

    public void SetColour(Color colour)
    {
      // Forcefully replace pixel with a single colour.
      _mean.Clear();
      _mean.AddColour(colour);
      _cachedColour = colour;
      _cacheValid = true;
    }

    public void AddSample(Color colour)
    {
      // Add a new sample to the pixel colour.
      _mean.AddColour(colour);
      _cacheValid = false;
    }

    public void AddSample(Color colour, out float difference)
    {
      // add a new sample to the pixel colour, but also report the colour difference
      _mean.AddColour(colour);
      Color newAverage = _mean.Average;

      // Sum of per-channel absolute changes between the new average and Colour. Eto channels are
      // floats in 0..1, so the result lies in 0..4; for example, red moving from 0.5 to 0.6 gives
      // 0.1.
      difference =
        Math.Abs(newAverage.R - Colour.R) +
        Math.Abs(newAverage.G - Colour.G) +
        Math.Abs(newAverage.B - Colour.B) +
        Math.Abs(newAverage.A - Colour.A);

      _cachedColour = _mean.Average;
      _cacheValid = true;
    }
  }
}
