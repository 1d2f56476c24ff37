using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Types.Colour;
using MathNet.Numerics.Random;
using System;
using System.Runtime.CompilerServices;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// A colour palette that extends if index gets larger than the number of initial colours.
  /// </summary>
  [Serializable]
  public sealed class ExtendingPalette
  {
    /// <summary>
    /// Creates a palette from OpenColor families.
    /// </summary>
    /// <param name="indices">Optional OpenColor shade indices.</param>
    /// <returns>A colour palette using OpenColor to set initial colours.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ExtendingPalette CreateOpenColorPalette(params int[] indices)
    {
      OpenColor.Family[] openColorFamilies = new OpenColor.Family[]{
        OpenColor.Family.Blue,
        OpenColor.Family.Yellow,
        OpenColor.Family.Pink,
        OpenColor.Family.Lime,
        OpenColor.Family.Grape,
        OpenColor.Family.Orange,
        OpenColor.Family.Teal,
        OpenColor.Family.Red,
        OpenColor.Family.Green,
        OpenColor.Family.Indigo,
        OpenColor.Family.Cyan
      };

      // By default there are three shade levels per family, giving 33 initial colours.
      if (indices.IsNullOrEmpty())
        indices = [ 6, 3, 9 ];

      // The layout is shade-major: all 11 families at the first shade, then all at the next shade.
      Color[] colors = new Color[openColorFamilies.Length * indices.Length];
      for (int i = 0; i < indices.Length; i++)
        for (int j = 0; j < openColorFamilies.Length; j++)
          colors[i * openColorFamilies.Length + j] = OpenColor.Create(openColorFamilies[j], indices[i]);

      return new ExtendingPalette(colors);
    }

    private readonly SpatialTree<Color> _palette;
    /// <summary>
    /// Creates a palette from initial colours.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ExtendingPalette(params Color[] initial)
    {
      // A null or empty input still yields one colour, so the tree is never empty for the nearest
      // item searches.
      if (initial.IsNullOrEmpty())
        initial = [ OpenColor.Blue6 ];
      _palette = CommonTrees.ColourTree(ChannelMapping.RgbNonLinear, initial);
    }
    /// <summary>
    /// Gets the colour at an index, extending the palette if needed.
    /// </summary>
    public Color this[int index]
    {
      get
      {
        // Colours are added one at a time until the index exists. A negative index skips the loop.
        while (index >= _palette.Count)
        {
          // Seeding with the current count makes the extension sequence the same for palettes that
          // hold the same colours.
          Xoshiro256StarStar random = new Xoshiro256StarStar(_palette.Count);
          Maths.MaximumSearch<Color> maximumSearch = new Maths.MaximumSearch<Color>();
          // The sample count grows with the palette, from 16 up to 1024 candidates per added
          // colour.
          int samples = _palette.Count.Clip(16, 1024);
          for (int i = 0; i < samples; i++)
          {
            ColorHSL candidate = new ColorHSL((float)random.NextDouble(0, 360),
              (float)random.NextDouble(0, 1),
              (float)random.NextDouble(0.1, 0.9), 1f);

            int nearestIndex = _palette.NearestItem(candidate);
            double distance = _palette.Distance(_palette[nearestIndex], candidate);
            // The candidate farthest from its nearest existing colour wins, spreading the new
            // colours apart.
            maximumSearch.Consider(distance, candidate);
          }

          _palette.Add(maximumSearch.Instance);
        }

        return _palette[index];
      }
    }
    /// <summary>
    /// Converts gradient into a series of samples of a given size and converts these to a palette.
    /// </summary>
    public static ExtendingPalette CreateGradientPalette(Gradient gradient, int samples)
    {
      Color[] colors = new Color[samples];
      int min = 0;
      int max = samples - 1;
      // With one sample, the range widens to -1 to 1 so the remap has a non-zero span and index 0
      // samples the middle.
      if (max == min)
      {
        min--;
        max += 1;
      }
      gradient = gradient.Remap(min, max);
      for (int i = 0; i < samples; i++)
        colors[i] = gradient.ColourAt(i);
      return new ExtendingPalette(colors);
    }
  }
}
