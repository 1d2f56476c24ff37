/*
 * Holds four corner points of a quadrilateral, built from two opposite rectangle corners, three
 * parallelogram corners or all four.
 */
using Eto.Drawing;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Contains the four corner points of a line bundle region.
  /// </summary>
  public sealed class BundleCorners
  {
    public BundleCorners(PointF first, PointF second) :
      this(first, new PointF(second.X, first.Y),
        second, new PointF(first.X, second.Y))
    {
    }

    /// <summary>
    /// The fourth corner completes a parallelogram opposite the second: with (0,0), (2,0) and
    /// (2,1), it is (0,0) + ((2,1) - (2,0)) = (0,1).
    /// </summary>
    public BundleCorners(PointF first, PointF second, PointF third) :
      this(first, second, third, first + (third - second))
    {
    }

    public BundleCorners(PointF first, PointF second, PointF third, PointF fourth)
    {
      Corner0 = first;
      Corner1 = second;
      Corner2 = third;
      Corner3 = fourth;
    }

    public PointF Corner0 { get; }
    public PointF Corner1 { get; }
    public PointF Corner2 { get; }
    public PointF Corner3 { get; }
  }
}
