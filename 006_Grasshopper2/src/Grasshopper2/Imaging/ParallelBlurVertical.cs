using System;
using Grasshopper2.Imaging.Shaders;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a parallel blurring operation operating on image columns.
  /// </summary>
  internal class ParallelBlurVertical : UnaryMapFilterWithArgument<NumberMap>
  {
    private readonly BlurProfileType _profile;

    /// <summary>
    /// Construct a new parallel blur process.
    /// </summary>
    public ParallelBlurVertical(NumberMap source, NumberMap radius, IMapSampler sampler, BlurProfileType profile) : base(source, sampler, radius)
    {
      _profile = profile;
    }

    /// <summary>
    /// Process each sample in a single column.
    /// </summary>
    protected override void Process(int x, double[] column, NumberMap original, NumberMap argument)
    {
      // The profile is seeded from the radius in the first row. It is rebuilt only when the radius
      // drifts more than 0.1 from the last one used, which matches the one-decimal rounding of the
      // profile caches.
      double radius = argument[x, 0];
      BlurProfile profile = BlurProfile.Create((float) radius, _profile);
      for (int y = 0; y < column.Length; y++)
      {
        double argumentSample = argument[x, y];
        if (Math.Abs(argumentSample - radius) > 0.1)
        {
          // We need to update the filter this round.
          profile = BlurProfile.Create((float) argumentSample, _profile);
          radius = argumentSample;
        }

        double final = 0.0;
        foreach (BlurSample sample in profile.Samples)
        {
          // Rows outside the map are projected by the sampler, so its tiling decides what edge
          // pixels blend with.
          int sampleCoordinate = Sampler.ProjectY(y + sample.Offset);
          // Values are read from original rather than the output column, so already blurred values
          // never feed back.
          final += original[x, sampleCoordinate] * sample.Weight;
        }

        column[y] = final;
      }
    }
  }
}
