using System;
using System.Linq;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Imaging.Raycasting.Shapes
{
  /// <summary>
  /// A shape that defines a polygonal area on flat space. This should be a closed area.
  /// </summary>
  public sealed class PolygonShape : Shape
  {
    #region Tools
    private static double[] ToX(PointF[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].X;
      return rs;
    }
    private static double[] ToY(PointF[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].Y;
      return rs;
    }
    private static double[] ToX(Point2d[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].X;
      return rs;
    }
    private static double[] ToY(Point2d[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].Y;
      return rs;
    }
    private static double[] ToX(Point3d[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].X;
      return rs;
    }
    private static double[] ToY(Point3d[] p)
    {
      var rs = new double[p.Length];
      for (int i = 0; i < p.Length; i++)
        rs[i] = p[i].Y;
      return rs;
    }
    #endregion

    /// <summary>
    /// Create a new polygon shape.
    /// </summary>
    /// <param name="corners">Array of corners.</param>
    public PolygonShape(params PointF[] corners) : this(ToX(corners), ToY(corners))
    { }
    /// <summary>
    /// Create a new polygon shape.
    /// </summary>
    /// <param name="corners">Array of corners.</param>
    public PolygonShape(params Point2d[] corners) : this(ToX(corners), ToY(corners))
    { }
    /// <summary>
    /// Create a new polygon shape.
    /// </summary>
    /// <param name="corners">Array of corners.</param>
    public PolygonShape(params Point3d[] corners) : this(ToX(corners), ToY(corners))
    { }
    /// <summary>
    /// Create a new polygon shape.
    /// </summary>
    /// <param name="x">Array of X coordinates.</param>
    /// <param name="y">Array of Y coordinates.</param>
    public PolygonShape(System.Collections.Generic.IEnumerable<double> x, System.Collections.Generic.IEnumerable<double> y)
      : this(x.ToArray(), y.ToArray())
    { }
    /// <summary>
    /// Create a new polygon shape.
    /// </summary>
    /// <param name="x">Array of X coordinates.</param>
    /// <param name="y">Array of Y coordinates.</param>
    private PolygonShape(double[] x, double[] y)
    {
      // Corner arrays are kept by reference, so the public IEnumerable overload always hands over
      // fresh arrays through ToArray.
      if (x.Length != y.Length) throw new ArgumentException("X and Y arrays must have the same length.");
      if (x.Length < 3) throw new ArgumentException("An n-gon must contain at least three corners.");

      _x = x; _y = y;
      _x0 = double.MaxValue;
      _x1 = double.MinValue;
      _y0 = double.MaxValue;
      _y1 = double.MinValue;
      for (int i = 0; i < x.Length; i++)
      {
        _x0 = Math.Min(_x0, x[i]);
        _x1 = Math.Max(_x1, x[i]);
        _y0 = Math.Min(_y0, y[i]);
        _y1 = Math.Max(_y1, y[i]);
      }
      // Zero width or zero height marks the polygon empty, so collinear corners contain no points.
      IsEmpty = _x0.Equals(_x1) || _y0.Equals(_y1);
    }

    /// <summary>The number of corners in this polygon.</summary>
    public int Count => _x.Length;

    /// <summary>Get corner number.</summary>
    /// <param name="index">Index of corner in array of corners.</param>
    /// <returns>X and Y coordinates packaged into a point.</returns>
    public Point2d Corner(int index)
    {
      return new Point2d(_x[index], _y[index]);
    }

    /// <summary>
    /// If <see langword="true"/>, this polygon will not contain any points.
    /// </summary>
    public bool IsEmpty { get; }

    /// <summary>Check if a point is within (possibly on the boundary of) the shape.</summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns><see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.</returns>
    public override bool IsCoincident(double x, double y)
    {
      //Completely cull out invalid entries: infinite, infinitesimal or empty.
      if (IsEmpty) return false;
      // The bounding box rejects most points before the loop over every edge.
      if (x < _x0 || x > _x1) return false;
      if (y < _y0 || y > _y1) return false;

      //Query the number of horizontal strokes that cross the X+ ray cast out from that point.
      int hp = ShootXPositive(x, y);
      //If that is an even number, the point lies outside of the polygon, otherwise inside.
      return hp % 2 == 1;
    }

    /// <summary>Check whether a box is within/outside/coincident with this polygon.</summary>
    /// <param name="box">Box to check.</param>
    /// <returns>Total if the box is completely within this polygon.</returns>
    public override Overlap Overlap(Box box)
    {
      //If box is to right of polygon, no overlap.
      if (box.X0 > _x1) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is to left of polygon, no overlap.
      if (box.X1 < _x0) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is above polygon, no overlap.
      if (box.Y0 > _y1) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //if box is below polygon, no overlap.
      if (box.Y1 < _y0) return Grasshopper2.Imaging.Raycasting.Overlap.None;
      //In all other cases, the box and polygon overlap.
      return Grasshopper2.Imaging.Raycasting.Overlap.Partial;
    }

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public override Box Bounds => new Box(_x0, _x1, _y0, _y1);

    #region Algorithm
    /// <summary>
    /// Count the number of lines that horizontal lines that cross
    /// the X+ ray cast from the vector (x, y)
    /// </summary>
    /// <param name="x">X coordinate of point to review.</param>
    /// <param name="y">Y coordinate of point to review.</param>
    /// <returns>Even numbers indicate outside the polygon, odd numbers are inside.</returns>
    private int ShootXPositive(double x, double y)
    {
      int counter = 0;
      for (int i = 0; i < _x.Length; i++)
      {
        // Index ii wraps to zero, so the last corner links back to the first and the outline is
        // always closed.
        int ii = (i + 1) % _x.Length;

        double xi = _x[i];
        double xii = _x[ii];
        double yi = _y[i];
        double yii = _y[ii];

        //Horizontal lines will be ignored.
        if (yi.Equals(yii))
        {
          //Unless they are on the ray!
          if (yi.Equals(y) && xi <= x && xii >= x)
            return 1;
          continue;
        }

        //Littoral vectors are acceptable.
        if (yi > y && yii > y)
          continue;
        if (yi < y && yii < y)
          continue;

        //Edges starting at the shot y are accounted for by the edge ending there.
        if (yi.Equals(y))
          continue;

        //An edge ending on the shot y only counts if the polygon crosses the ray there.
        if (yii.Equals(y) && xii >= x)
        {
          // At a vertex on the ray, comparing the incoming and outgoing directions tells a
          // crossing from a touch, such as a peak, which must not count.
          double next = FindNextDifferentY(ii);
          if (Math.Sign(yi - yii) != Math.Sign(yii - next))
            continue;
        }

        if (xi < x && xii < x)
          continue; //Vectors at left of shot are acceptable.
        // An edge fully right of the point and strictly spanning y must cross the ray, so it skips
        // the interpolation.
        if (!yii.Equals(y) && xi >= x && xii >= x)
        //If the end vertex is not at the shot y and both are to the right of the shot x.
        {
          ++counter;
          continue;
        }
        //All other vectors must be intersected.
        //https://www.codeproject.com/tips/84226/is-a-point-inside-a-polygon
        double dy = yii - yi;
        double dx = xii - xi;
        // The weight is never infinite because horizontal edges, where dy is zero, were skipped
        // above.
        double weight = (y - yi) / dy;
        if (xi + weight * dx < x)
          continue;

        ++counter;
      }
      return counter;
    }

    private double FindNextDifferentY(int index)
    {
      int initial = index;
      //Stepwise up the list of vertices until we find one with a different Y
      //or we find the one we started with.
      do
      {
        index = (index + 1) % _y.Length;
        // Reaching the start again means all corners share one y; the empty check normally stops
        // IsCoincident before this point.
        if (index == initial)
          throw new InvalidOperationException("Different Y could not be found. This should never have happened.");
      }
      while (_y[index].Equals(_y[initial]));
      return _y[index];
    }
    #endregion

    private readonly double[] _x;
    private readonly double[] _y;
    private readonly double _x0, _x1;
    private readonly double _y0, _y1;
  }
}
