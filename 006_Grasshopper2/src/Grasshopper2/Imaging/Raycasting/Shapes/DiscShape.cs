using System;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Imaging.Raycasting.Shapes
{
  /// <summary>
  /// A shape that represents a circular area on flat space.
  /// </summary>
  public sealed class DiscShape : Shape
  {
    /// <summary>Create a new disc shape.</summary>
    /// <param name="centre">Centre of the disc.</param>
    /// <param name="radius">Radius of disc.</param>
    public DiscShape(PointF centre, double radius) : this(centre.X, centre.Y, radius)
    { }
    /// <summary>Create a new disc shape.</summary>
    /// <param name="a">Centre of the disc.</param>
    /// <param name="radius">Radius of disc.</param>
    public DiscShape(Point2d a, double radius) : this(a.X, a.Y, radius)
    { }
    /// <summary>Create a new disc shape.</summary>
    /// <param name="x">X coordinate of the disc center.</param>
    /// <param name="y">Y coordinate of the disc center.</param>
    /// <param name="r">Radius of disc.</param>
    public DiscShape(double x, double y, double r)
    {
      _x = x; _y = y;
      // A negative radius is folded to its absolute value, so the disc and its bounds never turn
      // inside out.
      Radius = Math.Abs(r);
      // The squared radius is cached so containment tests compare squared distances and avoid a
      // square root per sample.
      _r2 = (Radius * Radius);
    }

    /// <summary>Get the center of this disc.</summary>
    public Point2d Centre => new Point2d(_x, _y);

    /// <summary>Gets the radius of this disc.</summary>
    public double Radius { get; }

    /// <summary>Check if a point is within (possibly on the boundary of) the shape.</summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns><see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.</returns>
    public override bool IsCoincident(double x, double y)
    {
      double dx = x - _x;
      double dy = y - _y;
      // Points exactly on the circle count as inside here, while Overlap uses a strict comparison
      // for corners.
      return ((dx * dx) + (dy * dy)) <= _r2;
    }

    /// <summary>Check whether a box is within/outside/coincident with this disc.</summary>
    /// <param name="box">Box to check.</param>
    /// <returns>Total if the box is completely within this disc.</returns>
    public override Overlap Overlap(Box box)
    {
      //Measure the distance to all corners
      bool i1 = (((box.X0 - _x) * (box.X0 - _x)) + ((box.Y0 - _y) * (box.Y0 - _y))) < _r2;
      bool i2 = (((box.X1 - _x) * (box.X1 - _x)) + ((box.Y0 - _y) * (box.Y0 - _y))) < _r2;
      // Corners are tested lazily; the first disagreement proves the box straddles the edge and
      // the rest are skipped.
      if (i1 != i2) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      bool i3 = (((box.X1 - _x) * (box.X1 - _x)) + ((box.Y1 - _y) * (box.Y1 - _y))) < _r2;
      if (i1 != i3) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      bool i4 = (((box.X0 - _x) * (box.X0 - _x)) + ((box.Y1 - _y) * (box.Y1 - _y))) < _r2;
      if (i1 != i4) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      // All four corners inside a disc means the box is fully contained, because a disc is convex.
      // When all four are outside, the box still meets the disc if its point nearest to the centre
      // lies inside.
      if (i1) return Grasshopper2.Imaging.Raycasting.Overlap.Total;
      double nx = Math.Max(box.X0, Math.Min(_x, box.X1));
      double ny = Math.Max(box.Y0, Math.Min(_y, box.Y1));
      return (((nx - _x) * (nx - _x)) + ((ny - _y) * (ny - _y))) < _r2 ? Grasshopper2.Imaging.Raycasting.Overlap.Partial :
        Grasshopper2.Imaging.Raycasting.Overlap.None;
    }

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public override Box Bounds => new Box(_x - Radius, _x + Radius, _y - Radius, _y + Radius);

    private readonly double _x, _y;
    private readonly double _r2;
  }
}
