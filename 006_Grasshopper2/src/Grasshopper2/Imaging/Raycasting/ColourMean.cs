/*
 * Accumulates colours into a running average and weights each sample's RGB by its alpha, so
 * transparent samples add nothing to the hue. When Mapping names a gamma, each sample passes
 * through Ungamma with that exponent before it is summed, and the averaged result passes through
 * Gamma after averaging. The sums and Count persist across AddColour calls until Clear resets
 * them, and Average can be read at any point.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed class ColourMean
  {
    /// <summary>
    /// These fields hold running sums of the alpha-premultiplied channels plus the total alpha.
    /// Average divides by _sumA to undo the weighting.
    /// </summary>
    private double _sumR;
    private double _sumG;
    private double _sumB;
    private double _sumA;

    public ColourMean(ColourMeanMapping mapping)
    {
      Mapping = mapping;
      _sumR = 0.0;
      _sumG = 0.0;
      _sumB = 0.0;
      _sumA = 0.0;
    }

    public ColourMean(ColourMeanMapping mapping, params global::Eto.Drawing.Color[] colours)
      : this(mapping)
    {
      AddColours(colours);
    }

    public int Count { get; private set; }

    public ColourMeanMapping Mapping { get; }

    public global::Eto.Drawing.Color Average
    {
      get
      {
        // An average with no samples is transparent.
        if (Count == 0)
          return global::Eto.Drawing.Colors.Transparent;
        if (Count == 1)
        {
          // With one sample the sums hold premultiplied channels, so RGB is divided by alpha to
          // restore the colour.
          double s = _sumA > 0.0 ? 1.0 / _sumA : 0.0;
          var one = new global::Eto.Drawing.Color((float) (_sumR * s), (float) (_sumG * s), (float) (_sumB * s), (float) _sumA);
          switch (Mapping)
          {
            case ColourMeanMapping.None: return one;
            case ColourMeanMapping.Gamma20: return one.Gamma(2.0f);
            case ColourMeanMapping.Gamma22: return one.Gamma(2.2f);
            case ColourMeanMapping.Gamma24: return one.Gamma(2.4f);
            default:
              throw new ArgumentOutOfRangeException("Mapping");
          }
        }

        // Divides the premultiplied sums by total alpha to recover straight colour;
        // all-transparent samples give transparent black.
        double a = _sumA > 0.0 ? 1.0 / _sumA : 0.0;
        double r = (_sumR * a).Clip(0.0, 1.0);
        double g = (_sumG * a).Clip(0.0, 1.0);
        double b = (_sumB * a).Clip(0.0, 1.0);
        double alpha = 1.0;

        // Alpha stays at 1 unless the total alpha falls short of one per sample. Averaging opaque
        // red with fully transparent black gives the sums R=1, A=1 and Count=2, so the result is
        // red with alpha 0.5.
        if (_sumA < Count - 0.001)
        {
          alpha = _sumA / Count;
        }

        var col = new global::Eto.Drawing.Color((float) r, (float) g, (float) b, (float) alpha);
        switch (Mapping)
        {
          case ColourMeanMapping.None: return col;
          case ColourMeanMapping.Gamma20: return col.Gamma(2.0f);
          case ColourMeanMapping.Gamma22: return col.Gamma(2.2f);
          case ColourMeanMapping.Gamma24: return col.Gamma(2.4f);
          default:
            throw new ArgumentOutOfRangeException("Mapping");
        }
      }
    }

    public void Clear()
    {
      _sumR = 0.0;
      _sumG = 0.0;
      _sumB = 0.0;
      _sumA = 0.0;
      Count = 0;
    }

    public void AddColours(IEnumerable<global::Eto.Drawing.Color> colours)
    {
      foreach (global::Eto.Drawing.Color c in colours)
        AddColour(c);
    }

    /// <summary>
    /// The switch only adjusts the colour. Every gamma case jumps to the break of the None case,
    /// and an undefined Mapping throws before any sum changes.
    /// </summary>
    public void AddColour(global::Eto.Drawing.Color colour)
    {
      switch (Mapping)
      {
        case ColourMeanMapping.None:
          break;
        case ColourMeanMapping.Gamma20:
          colour = colour.Ungamma(2.0f);
          goto case ColourMeanMapping.None;
        case ColourMeanMapping.Gamma22:
          colour = colour.Ungamma(2.2f);
          goto case ColourMeanMapping.None;
        case ColourMeanMapping.Gamma24:
          colour = colour.Ungamma(2.4f);
          goto case ColourMeanMapping.None;
        default:
          throw new ArgumentOutOfRangeException("Mapping");
      }

      // Premultiplying by alpha makes each sample's colour count in proportion to its opacity.
      double aW = colour.A * colour.R;
      double aX = colour.A * colour.G;
      double aY = colour.A * colour.B;
      double aZ = colour.A;

      _sumR += aW;
      _sumG += aX;
      _sumB += aY;
      _sumA += aZ;

      Count++;
    }
  }
}
