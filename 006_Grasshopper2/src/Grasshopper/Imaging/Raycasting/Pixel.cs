using System;
using Eto.Drawing;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Represents a pixel's present status.
  /// </summary>
  public sealed class Pixel
  {
    /// <summary>
    /// Samples are averaged through a Gamma20 mapping, so the stored colour is that mean rather
    /// than a plain arithmetic one.
    /// </summary>
    private readonly ColourMean _mean = new ColourMean(ColourMeanMapping.Gamma20);
    private Color _cachedColour;
    private bool _cacheValid;

    /// <summary>
    /// Create a new Pixel.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public Pixel(int x, int y)
    {
      X = x;
      Y = y;
      Completed = false;
      Consistency = 0;
      _cachedColour = Colors.Transparent;
      // A fresh pixel has no samples, so transparent is taken as its valid cached colour.
      _cacheValid = true;
    }

    /// <summary>
    /// Gets the <see cref="Pixel"/>'s X index.
    /// </summary>
    public int X { get; }
    /// <summary>
    /// Gets the <see cref="Pixel"/>'s Y index.
    /// </summary>
    public int Y { get; }

    /// <summary>
    /// Count the number of colours measured.
    /// </summary>
    public int N => _mean.Count;

    /// <summary>
    /// Get the actual pixel colour.
    /// </summary>
    public Color Colour
    {
      get
      {
        // The average is recomputed lazily, only after a plain AddSample has invalidated the
        // cache.
        if (!_cacheValid)
        {
          _cachedColour = _mean.Average;
          _cacheValid = true;
        }
        return _cachedColour;
      }
    }

    /// <summary>
    /// Gets or sets the flag to indicate whether this <see cref="Pixel"/> is done being sampled.
    /// </summary>
    public bool Completed { get; set; }

    /// <summary>
    /// Gets or sets the consecutive completion score for this <see cref="Pixel"/>. When the maximum completion score
    /// is breached, the <see cref="Completed"/> flag will be set to true.
    /// </summary>
    public int Consistency { get; set; }

    /// <summary>
    /// Gets the next ray that should be used to sample this <see cref="Pixel"/>.
    /// </summary>
    public Ray NextRay()
    {
      // The sample count picks the offset, so each new sample lands on the next position of the
      // pattern within the pixel square.
      SamplingPattern.GetSampleOffset(N, out var u, out var v);
      return new Ray(X + u, Y + v, int.MaxValue);
    }

    /// <summary>
    /// Set this pixel's colour.
    /// </summary>
    /// <param name="colour"></param>
    public void SetColour(Color colour)
    {
      // A coarse pass overwrites the pixel, so earlier samples are discarded and the pixel
      // restarts with a count of one.
      _mean.Clear();
      _mean.AddColour(colour);
      _cachedColour = colour;
      _cacheValid = true;
    }

    /// <summary>
    /// Add a sample to this pixel.
    /// </summary>
    /// <param name="colour"></param>
    public void AddSample(Color colour) 
    {
      _mean.AddColour(colour);
      _cacheValid = false;
    }

    /// <summary>
    /// Add a sample to this pixel.
    /// </summary>
    /// <param name="colour"></param>
    /// <param name="difference"></param>
    public void AddSample(Color colour, out float difference)
    {
      _mean.AddColour(colour);
      var actual = _mean.Average;

      // Colour still returns the previous cached value here, so the difference measures how far
      // this sample moved the average, summed over all four channels.
      difference = Math.Abs(actual.R - Colour.R) +
                   Math.Abs(actual.G - Colour.G) +
                   Math.Abs(actual.B - Colour.B) +
                   Math.Abs(actual.A - Colour.A);
      // The cache is refreshed only after the comparison, since refreshing first would make the
      // difference always zero.
      _cachedColour = _mean.Average;
      _cacheValid = true;
    }
  }
}
