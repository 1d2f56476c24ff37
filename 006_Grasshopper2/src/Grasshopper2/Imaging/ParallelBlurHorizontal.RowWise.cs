using System;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a parallel blurring operation operating on image rows.
  /// </summary>
  internal class ParallelBlurHorizontal : UnaryMapFilterWithArgument<NumberMap>
  {
    private readonly BlurProfileType _profile;

    /// <summary>
    /// Construct a new parallel blur process.
    /// </summary>
    public ParallelBlurHorizontal(NumberMap source, NumberMap radius, IMapSampler sampler, BlurProfileType profile)
      : base(source, sampler, radius)
    {
      _profile = profile;
    }

    /// <summary>
    /// Process each sample in a single row.
    /// </summary>
    protected override void Process(int y, double[] row, NumberMap original, NumberMap argument)
    {
      // The profile is seeded from the radius in the first column. It is rebuilt only when the
      // radius drifts more than 0.1 from the last one used, which matches the one-decimal rounding
      // of the profile caches.
      double radius = argument[0, y];
      BlurProfile profile = BlurProfile.Create((float) radius, _profile);
      for (int x = 0; x < row.Length; x++)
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
          // Columns outside the map are projected by the sampler, so its tiling decides what edge
          // pixels blend with.
          int sampleCoordinate = Sampler.ProjectX(x + sample.Offset);
          // Values are read from original rather than the output row, so already blurred values
          // never feed back.
          final += original[sampleCoordinate, y] * sample.Weight;
        }

        row[x] = final;
      }
    }
  }
}
