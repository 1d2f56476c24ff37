using Eto.Drawing;

namespace Grasshopper2.Extensions;

/// <summary>An ordered set of four 2d cartesian corners.</summary>
public sealed class BundleCorners
{
  /// <summary>Creates a corner geometry two corner come together.</summary>
  /// <param name="first">a ↦ 0</param>
  /// <param name="second">b ↦ 2</param>
  public BundleCorners(PointF first, PointF second) :
    this(first, new PointF(second.X, first.Y), second, new PointF(first.X, second.Y)) {}

  /// <summary>Creates a corner geometry three corners come together.</summary>
  /// <param name="first">a ↦ 0</param>
  /// <param name="second">b ↦ 1</param>
  /// <param name="third">c ↦ 2</param>
  public BundleCorners(PointF first, PointF second, PointF third) :
    this(first, second, third, first + (third - second)) {}

  /// <summary>Creates a corner geometry four corners come together.</summary>
  /// <param name="first">a ↦ 0</param>
  /// <param name="second">b ↦ 1</param>
  /// <param name="third">c ↦ 2</param>
  /// <param name="fourth">d ↦ 3</param>
  public BundleCorners(PointF first, PointF second, PointF third, PointF fourth)
  {
    // Corners go round the quad in order, so 0 and 2 are opposite. The two-point form makes an
    // axis-aligned rectangle: (0,0) and (4,3) give (0,0), (4,0), (4,3), (0,3).
    this.Corner0 = first;
    this.Corner1 = second;
    // The three-point form finishes a parallelogram with corner 3 = first + (third - second). For
    // (0,0), (4,0), (5,3) that gives (1,3).
    this.Corner2 = third;
    this.Corner3 = fourth;
  }

  /// <summary>Special name for the corner at index 0</summary>
  public PointF Corner0 { get; }
  /// <summary>Special name for the corner at index 1</summary>
  public PointF Corner1 { get; }
  /// <summary>Special name for the corner at index 2</summary>
  public PointF Corner2 { get; }
  /// <summary>Special name for the corner at index 3</summary>
  public PointF Corner3 { get; }
}
