using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Imaging.Raycasting.Shapes
{
  /// <summary>
  /// A shape that represents a quadrilateral area on flat space.
  /// This may not be a closed area.
  /// </summary>
  public sealed class QuadShape : Shape
  {
    /// <summary>Create a new quad shape.</summary>
    /// <param name="a">First of the four corners.</param>
    /// <param name="b">Second of the four corners.</param>
    /// <param name="c">Third of the four corners.</param>
    /// <param name="d">Fourth of the four corners.</param>
    public QuadShape(PointF a, PointF b, PointF c, PointF d)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
    { }
    /// <summary>Create a new quad shape.</summary>
    /// <param name="a">First of the four corners.</param>
    /// <param name="b">Second of the four corners.</param>
    /// <param name="c">Third of the four corners.</param>
    /// <param name="d">Fourth of the four corners.</param>
    public QuadShape(Point2d a, Point2d b, Point2d c, Point2d d)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
    { }
    /// <summary>Create a new quad shape.</summary>
    /// <param name="a">First of the four corners.</param>
    /// <param name="b">Second of the four corners.</param>
    /// <param name="c">Third of the four corners.</param>
    /// <param name="d">Fourth of the four corners.</param>
    public QuadShape(Point3d a, Point3d b, Point3d c, Point3d d)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
    { }
    /// <summary>Create a new quad shape.</summary>
    /// <param name="ax">First horizontal corner.</param>
    /// <param name="ay">First vertical corner.</param>
    /// <param name="bx">Second horizontal corner.</param>
    /// <param name="by">Second vertical corner.</param>
    /// <param name="cx">Third horizontal corner.</param>
    /// <param name="cy">Third vertical corner.</param>
    /// <param name="dx">Fourth horizontal corner.</param>
    /// <param name="dy">Fourth vertical corner.</param>
    public QuadShape(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
    {
      _ax = ax; _ay = ay;
      _bx = bx; _by = by;
      _cx = cx; _cy = cy;
      _dx = dx; _dy = dy;
    }

    /// <summary>Gets the first corner.</summary>
    public Point2d A => new Point2d(_ax, _ay);

    /// <summary>Gets the second corner.</summary>
    public Point2d B => new Point2d(_bx, _by);

    /// <summary>Gets the third corner.</summary>
    public Point2d C => new Point2d(_cx, _cy);

    /// <summary>Gets the fourth corner.</summary>
    public Point2d D => new Point2d(_dx, _dy);

    /// <summary>Check if a point is within (possibly on the boundary of) the shape.</summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns><see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.</returns>
    public override bool IsCoincident(double x, double y)
    {
      // Each side value is the sign of the point relative to one directed edge, so corners may run
      // in either winding as long as every side agrees.
      int side1 = Transform2D.CrossSign(x - _ax, y - _ay, _bx - _ax, _by - _ay);
      int side2 = Transform2D.CrossSign(x - _bx, y - _by, _cx - _bx, _cy - _by);
      //For each of the four corners, we are finding which side the point is on 
      //relative to the quadrilateral edge (the line joining the two corners).
      //If the point is on the edge, it will come back as zero. This is a special 
      //case. If it isn't, then it will retunr -1 or +1 to indicate side which in turn 
      //indicate inside or outside respectively (assuming clockwise order).
      if (side1 == 0)
      {
        if (side2 == 0)
          //Signal coincidence if any two vertices register zero as their side
          return true;
        // When the point lies on the first edge, the second edge's side becomes the reference for
        // the remaining checks.
        side1 = side2;
      }
      //The logic below treats side 1 as the reference and returns false if the point is 
      //on the opposite side.
      else if (side2 != 0 && side1 != side2)
        return false;

      {
        // Zero from any edge is tolerated, so points on edges or their extensions pass as long as
        // no edge gives the opposite sign.
        int side3 = Transform2D.CrossSign(x - _cx, y - _cy, _dx - _cx, _dy - _cy);
        if (side3 != 0 && side3 != side1)
          return false;
        int side4 = Transform2D.CrossSign(x - _dx, y - _dy, _ax - _dx, _ay - _dy);
        if (side4 != 0 && side4 != side1)
          return false;
      }
      return true;
    }

    /// <summary>Check whether a box is within/outside/coincident with this shape.</summary>
    /// <param name="box">Box to check.</param>
    /// <returns>Total if the box is completely within this shape.</returns>
    /// <remarks>
    /// We could do a lot of clever things with calculus and vector mathematics here,
    /// but since we're looking for speed we'd rather do the more naive method.
    /// </remarks>
    public override Overlap Overlap(Box box)
    {
      //If box is to left of quad, no overlap.
      if (box.X1 < Maths.Min(_ax, _bx, _cx, _dx)) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is to right of quad, no overlap.
      if (box.X0 > Maths.Max(_ax, _bx, _cx, _dx)) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is below quad, no overlap.
      if (box.Y1 < Maths.Min(_ay, _by, _cy, _dy)) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is above quad, no overlap.
      if (box.Y0 > Maths.Max(_ay, _by, _cy, _dy)) return Grasshopper2.Imaging.Raycasting.Overlap.None;

      //If we don't find an edge, we call a full escape!
      bool i1 = IsCoincident(box.X0, box.Y0);
      // Containment is sampled at the corners first; for a convex quad all four inside means Total.
      // When all corners fall outside, the quad edges are checked for one that separates the box.
      bool i2 = IsCoincident(box.X1, box.Y0);
      if (i1 != i2) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      bool i3 = IsCoincident(box.X1, box.Y1);
      if (i1 != i3) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      bool i4 = IsCoincident(box.X0, box.Y1);
      if (i1 != i4) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      if (!i1 && !IsSeparated(box)) return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
      return i1 ? Grasshopper2.Imaging.Raycasting.Overlap.Total :
        Grasshopper2.Imaging.Raycasting.Overlap.None;
    }

    private bool IsSeparated(Box box)
    {
      var area = (_ax * _by - _bx * _ay) + (_bx * _cy - _cx * _by) + (_cx * _dy - _dx * _cy) + (_dx * _ay - _ax * _dy);
      return IsOutside(box, area, _ax, _ay, _bx, _by) || IsOutside(box, area, _bx, _by, _cx, _cy)
          || IsOutside(box, area, _cx, _cy, _dx, _dy) || IsOutside(box, area, _dx, _dy, _ax, _ay);
    }
    private static bool IsOutside(Box box, double area, double px, double py, double qx, double qy)
    {
      double ex = qx - px, ey = qy - py;
      return area * (ex * (box.Y0 - py) - ey * (box.X0 - px)) < 0
          && area * (ex * (box.Y0 - py) - ey * (box.X1 - px)) < 0
          && area * (ex * (box.Y1 - py) - ey * (box.X0 - px)) < 0
          && area * (ex * (box.Y1 - py) - ey * (box.X1 - px)) < 0;
    }

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public override Box Bounds => new Box(
      Maths.Min(_ax, _bx, _cx, _dx), Maths.Max(_ax, _bx, _cx, _dx),
      Maths.Min(_ay, _by, _cy, _dy), Maths.Max(_ay, _by, _cy, _dy));

    private readonly double _ax, _ay;
    private readonly double _bx, _by;
    private readonly double _cx, _cy;
    private readonly double _dx, _dy;
  }
}
