using Eto.Drawing;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// ColourMean accumulates an arbitrary list of colours and blends them into an
  /// 'average' colour, taking into account the premultiplied alpha values of each sample.
  /// </summary>
  public sealed class ColourMean
  {
    private double _sumR, _sumG, _sumB, _sumA;

    /// <summary>
    /// Initializes a new instance of the ColourMean class.
    /// </summary>
    /// <param name="mapping">Gamma mapping type used when sampling and computing the mean.</param>
    public ColourMean(ColourMeanMapping mapping)
    {
      Mapping = mapping;
      _sumR = 0.0;
      _sumG = 0.0;
      _sumB = 0.0;
      _sumA = 0.0;
    }

    /// <summary>
    /// Initializes a new instance of the ColourMean class, enumerates the specified input colours.
    /// </summary>
    /// <param name="mapping">Gamma mapping type used when sampling and computing the mean.</param>
    /// <param name="colours">The colours to sample.</param>
    public ColourMean(ColourMeanMapping mapping, params Color[] colours)
      : this(mapping)
    {
      AddColours(colours);
    }

    /// <summary>
    /// Gets the number of colours currently enumerated by this ColourMean object.
    /// </summary>
    public int Count
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the gamma correction mapping.
    /// </summary>
    public ColourMeanMapping Mapping { get; }

    /// <summary>
    /// Compute the average of the currently enumerated colours. Note if Count is zero, the
    /// result will return <see cref="Colors.Transparent"/>.
    /// </summary>
    public Color Average
    {
      get
      {
        if (Count == 0)
        {
          return Colors.Transparent;
        }

        if (Count == 1)
        {
          // With one sample the sums equal that sample's premultiplied channels, so RGB is divided
          // by alpha to undo the premultiplication. The value is then mapped back through Gamma.
          double s = _sumA > 0.0 ? 1.0 / _sumA : 0.0;
          var colour = new Color((float)(_sumR * s), (float)(_sumG * s), (float)(_sumB * s), (float)_sumA);

          switch (Mapping)
          {
            case ColourMeanMapping.None: return colour;
            case ColourMeanMapping.Gamma20: return colour.Gamma(2.0f);
            case ColourMeanMapping.Gamma22: return colour.Gamma(2.2f);
            case ColourMeanMapping.Gamma24: return colour.Gamma(2.4f);
            default: throw new ArgumentOutOfRangeException(nameof(Mapping));
          }
        }

        // Dividing by the total alpha undoes the premultiplication, so the mean colour is weighted
        // by opacity. Two samples, red at alpha 1 and blue at alpha 0, average to pure red. When
        // every sample is fully transparent, _sumA is zero and inv is set to zero.
        double inv = _sumA > 0.0 ? 1.0 / (_sumA) : 0.0;
        double r = (_sumR * inv).Clip(0.0, 1.0);
        double g = (_sumG * inv).Clip(0.0, 1.0);
        double b = (_sumB * inv).Clip(0.0, 1.0);
        double a = 1.0;

        // Alpha is the plain mean of the sample alphas. Totals within 0.001 of Count snap to fully
        // opaque, so rounding does not leave nearly opaque results.
        if (_sumA < Count - 0.001)
        {
          a = _sumA / Count;
        }

        var value = new Color((float)r, (float)g, (float)b, (float)a);

        switch (Mapping)
        {
          case ColourMeanMapping.None: return value;
          case ColourMeanMapping.Gamma20: return value.Gamma(2.0f);
          case ColourMeanMapping.Gamma22: return value.Gamma(2.2f);
          case ColourMeanMapping.Gamma24: return value.Gamma(2.4f);
          default: throw new ArgumentOutOfRangeException(nameof(Mapping));
        }
      }
    }

    /// <summary>
    /// Resets the mean to zero values.
    /// </summary>
    public void Clear()
    {
      _sumR = 0.0;
      _sumG = 0.0;
      _sumB = 0.0;
      _sumA = 0.0;
      Count = 0;
    }

    /// <summary>
    /// Enumerates a set of colors and then appends it to the current mean summation.
    /// </summary>
    /// <param name="colours">The colors to append.</param>
    public void AddColours(IEnumerable<Color> colours)
    {
      foreach (Color colour in colours)
      {
        AddColour(colour);
      }
    }

    /// <summary>
    /// Enumerates a single color into the mean summation.
    /// </summary>
    /// <param name="colour">The color to append.</param>
    public void AddColour(Color colour)
    {
      switch (Mapping)
      {
        // Samples are converted to linear space with Ungamma before summing, and Average applies
        // Gamma again. Both must use the same exponent.
        case ColourMeanMapping.Gamma20: colour = colour.Ungamma(2.0f); goto case ColourMeanMapping.None;
        case ColourMeanMapping.Gamma22: colour = colour.Ungamma(2.2f); goto case ColourMeanMapping.None;
        case ColourMeanMapping.Gamma24: colour = colour.Ungamma(2.4f); goto case ColourMeanMapping.None;
        // This default sits before case None, but the goto targets keep the gamma cases reaching
        // the summation. Undefined mapping values throw here before anything is added.
        default: throw new ArgumentOutOfRangeException(nameof(Mapping));

        case ColourMeanMapping.None:
          double r = colour.A * colour.R;
          double g = colour.A * colour.G;
          double b = colour.A * colour.B;
          double a = colour.A;

          this._sumR += r;
          this._sumG += g;
          this._sumB += b;
          this._sumA += a;

          ++Count;
          break;
      }
    }
  }
}
