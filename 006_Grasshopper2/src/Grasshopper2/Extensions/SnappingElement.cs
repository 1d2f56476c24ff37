using System;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Elements sort by snapping range, and a null element always sorts before any element.
  /// </summary>
  public abstract class SnapElement : ISnapElement, IComparable<ISnapElement>
  {
    public abstract bool Snap(double x, double y, out double snapX, out double snapY);

    protected SnapElement(float range)
    {
      Range = range;
    }

    /// <summary>
    /// Returns the assigned snapping range.
    /// </summary>
    public float Range { get; }

    public int CompareTo(ISnapElement other)
    {
      if (other is null) return 1;

      return Range.CompareTo(other.Range);
    }
  }


  public sealed class SnapLine : SnapElement
  {
    /// <summary>
    /// The base range is the absolute span. For range0 = 10 and range1 = 4 it is 6, whatever order
    /// the ends are given in.
    /// </summary>
    public SnapLine(double value, bool isVertical, float range0, float range1, float domain0, float domain1) : base(System.Math.Abs(range1 - range0))
    {
      Value = value;
      IsVertical = isVertical;

      Range0 = range0;
      Range1 = range1;

      Domain0 = domain0;
      Domain1 = domain1;

      // Halving each end before adding avoids float overflow when the ends are near
      // float.MaxValue.
      Centre = 0.5f * range0 + 0.5f * range1;
    }

    /// <summary>
    /// Returns the unsnapped value. If this <see cref="SnapLine"/> is vertical, the <see cref="Value"/>
    /// is the x-coordinate, otherwise, it is the y-coordinate.
    /// </summary>
    public double Value { get; }

    /// <summary>
    /// Indicates whether this snap line is vertical or horizontal.
    /// </summary>
    public bool IsVertical { get; }

    /// <summary>
    /// Indicates whether this snap line is horizontal or vertical.
    /// </summary>
    public bool IsHorizontal => !IsVertical;

    /// <summary>
    /// Returns the point where the snap line range actually starts.
    /// </summary>
    public float Range0 { get; }

    /// <summary>
    /// Returns the point where the snap line range actually ends.
    /// </summary>
    public float Range1 { get; }

    /// <summary>
    /// Returns the mathematical centre between <see cref="Range0"/> and <see cref="Range1"/>.
    /// </summary>
    public float Centre { get; }

    /// <summary>
    /// Returns the beginning of the domain of the snap line parameter value.
    /// </summary>
    public float Domain0 { get; }

    /// <summary>
    /// Returns the end of the domain of the snap line parameter value.
    /// </summary>
    public float Domain1 { get; }

    /// <summary>
    /// Indicates that the snap line has an explicitly defined parameter domain.
    /// </summary>
    public bool IsLimitedDomain
    {
      get
      {
        // The domain counts as unlimited only when both ends are unbounded, using either the
        // extreme float values or infinities. A single bounded end makes it limited.
        if (Domain0.Equals(float.MinValue) || float.IsNegativeInfinity(Domain0))
          if (Domain1.Equals(float.MaxValue) || float.IsPositiveInfinity(Domain1))
            return false;

        return true;
      }
    }

    public override bool Snap(double x, double y, out double snapX, out double snapY)
    {
      snapX = x;
      snapY = y;
      return false;
    }
  }
}
