/*
 * Abstract base for snap elements that carry a fixed Range and sort by it in ascending order; a
 * null element is ordered before any instance.
 */
using System;
using Grasshopper.Graphics;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
  public abstract class SnapElement : ISnapElement, IComparable<ISnapElement>
  {
    public float Range { get; }

    protected SnapElement(float range)
    {
      Range = range;
    }

    /// <returns>True if snap succeeded, false otherwise</returns>
    public abstract bool Snap(double x, double y, out double snapX, out double snapY);

    public int CompareTo(ISnapElement other)
    {
      if (other == null)
        return 1;

      return Range.CompareTo(other.Range);
    }
  }
}
