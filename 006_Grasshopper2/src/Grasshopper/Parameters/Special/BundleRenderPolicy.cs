/*
 * Immutable holders for bar data. Each segment keeps the integer histogram value, y position and
 * colour given to its constructor. Each bar keeps an index, a lower and upper bound, and the
 * segment array it was given, which it does not copy.
 */
using Eto.Drawing;
using Grasshopper.Utility;

namespace Grasshopper.Parameters.Special
{
  internal readonly struct BundleBarSegment
  {
    public BundleBarSegment(int histogram, int y, Color colour)
    {
      Y = y;
      C = colour;
      H = histogram;
    }

    public int H { get; }
    public int Y { get; }
    public Color C { get; }
  }

  internal sealed class BundleBar
  {
    public readonly BundleBarSegment[] Segments;
    public readonly int Index;

    public readonly double Lower;
    public readonly double Upper;

    public BundleBar(int index, double lower, double upper, BundleBarSegment[] segments)
    {
      Segments = segments;
      Index = index;
      Lower = lower;
      Upper = upper;
    }
  }
}
