using System;

namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// The order in which rays are cast into a pixel. The first sample hits the pixel centre, later
  /// samples follow the Halton sequence in bases 2 and 3, so every prefix of the pattern covers the
  /// pixel square evenly.
  /// </summary>
  public static class SamplingPattern
  {
    /// <summary>
    /// The number of distinct offsets in the pattern.
    /// </summary>
    public const int SampleCount = 5000;

    /// <summary>
    /// The offset within the unit pixel square of the sample with the given index. Indices beyond
    /// the pattern wrap around to its start.
    /// </summary>
    public static void GetSampleOffset(int index, out double x, out double y)
    {
      index = Math.Abs(index % SampleCount);
      if (index == 0)
      {
        x = 0.5;
        y = 0.5;
        return;
      }
      x = Halton(index, 2);
      y = Halton(index, 3);
    }

    private static double Halton(int index, int radix)
    {
      double result = 0.0;
      double fraction = 1.0 / radix;
      while (index > 0)
      {
        result += (index % radix) * fraction;
        index /= radix;
        fraction /= radix;
      }
      return result;
    }
  }
}
