#region Usings

using Eto.Drawing;
using Rhino.Geometry;
using RectangleGeometry = Rhino.Geometry.Rectangle3d;
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Rectangle = Eto.Drawing.Rectangle;
using Point = Eto.Drawing.Point;

#endregion

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Provides a set of static (Shared in Visual Basic) methods for Eto.Drawing rectangles.
  /// </summary>
  /// <since>5.1</since>
  public static class RectangleExtensionMethods
  {
    /// <summary>
    /// Tests whether an Eto.Drawing.Point is contained within a Rectangle structure.
    /// </summary>
    /// <since>5.1</since>
    public static bool Contains(this Rectangle rectangle, PointF point)
    {
      // Edges are inclusive, so a point exactly on Right or Bottom is contained.
      if (point.X < rectangle.Left) return false;
      if (point.X > rectangle.Right) return false;
      if (point.Y < rectangle.Top) return false;
      if (point.Y > rectangle.Bottom) return false;
      return true;
    }

    /// <summary>
    /// Grow to contain point. If the point lies within the rectangle, the rectangle is unchanged.
    /// </summary>
    /// <since>5.1</since>
    public static Rectangle Grow(this Rectangle rectangle, Point point)
    {
      // Taking the minimum and maximum per side means a point already inside leaves every side
      // unchanged.
      var left = Math.Min(point.X, rectangle.Left);
      var right = Math.Max(point.X, rectangle.Right);
      var top = Math.Min(point.Y, rectangle.Top);
      var bottom = Math.Max(point.Y, rectangle.Bottom);
      return Rectangle.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Grow to contain point. If the point lies within the rectangle, the rectangle is unchanged.
    /// </summary>
    /// <since>5.1</since>
    public static RectangleF Grow(this RectangleF rectangle, PointF point)
    {
      var left = Math.Min(point.X, rectangle.Left);
      var right = Math.Max(point.X, rectangle.Right);
      var top = Math.Min(point.Y, rectangle.Top);
      var bottom = Math.Max(point.Y, rectangle.Bottom);
      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Tests whether an Eto.Drawing.Point is contained within the ellipse of a Rectangle structure.
    /// </summary>
    /// <since>5.1</since>
    public static bool ContainsInEllipse(this Rectangle rectangle, PointF point)
    {
      return ContainsInEllipse((RectangleF)rectangle, point);
    }

    /// <summary>
    /// Tests whether an Eto.Drawing.PointF is contained within the ellipse of a Rectangle structure.
    /// </summary>
    /// <since>5.1</since>
    public static bool ContainsInEllipse(this RectangleF rectangle, PointF point)
    {
      // The bounding box test rejects points outside the box before the ellipse test. Points on
      // the box edge still go on to the ellipse equation.
      if (!Contains(rectangle, point, 0f))
      {
        return false;
      }

      var c = Centre(rectangle);

      // Normalises the offset to the unit circle. The point is inside when u² + v² ≤ 1, so the
      // ellipse's own boundary counts as inside.
      var u = (point.X - c.X) / (0.5f * rectangle.Width);
      var v = (point.Y - c.Y) / (0.5f * rectangle.Height);

      return u * u + v * v <= 1;
    }

    /// <summary>
    /// Tests whether a point is contained in a rectangle, with horizontal and/or vertical tolerance.
    /// </summary>
    /// <param name="rectangle">The rectangle to test.</param>
    /// <param name="point">The point to look for.</param>
    /// <param name="padding">Both horizontal and vertical tolerance.</param>
    /// <returns>True if the point lies in the wrapped area, False if it does not.</returns>
    public static bool Contains(this RectangleF rectangle, PointF point, float padding)
    {
      // A negative padding shrinks the accepted area instead of enlarging it.
      return point.X >= rectangle.Left - padding && point.X <= rectangle.Right + padding
             && point.Y >= rectangle.Top - padding && point.Y <= rectangle.Bottom + padding;
    }

    /// <summary>
    /// Returns the closest point on the perimeter of a rectangle.
    /// This means that once the X coordinate lies within the rectangle,
    /// the point is either moved to the left or right edge, whichever is closest.
    /// If the point lies in the middle of the rectangle, it is moved to one
    /// of the four edges, whichever is closest.
    /// </summary>
    /// <param name="rectangle">Rectangle to consider.</param>
    /// <param name="point">Point to find.</param>
    /// <returns>A point on the perimeter of the rectangle.</returns>
    /// <since>5.1</since>
    public static Point ClosestPointOn(this Rectangle rectangle, Point point)
    {
      // Clamps the point into the rectangle first, so points outside end up on the nearest edge or
      // corner. That edge's distance is then zero and wins the comparison below.
      if (point.X < rectangle.Left) point.X = rectangle.Left;
      else if (point.X > rectangle.Right) point.X = rectangle.Right;
      if (point.Y < rectangle.Top) point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom) point.Y = rectangle.Bottom;

      var d0 = Math.Abs(point.X - rectangle.Left);
      var d1 = Math.Abs(point.X - rectangle.Right);
      var d2 = Math.Abs(point.Y - rectangle.Top);
      var d3 = Math.Abs(point.Y - rectangle.Bottom);

      // Ties are resolved in the order Left, Right, Top, Bottom. For example, the centre of a
      // square moves to its left edge. A point such as (2, 5) in a 10x10 rectangle at the origin
      // has d0 = 2 and moves to (0, 5).
      if (d0 <= d1 && d0 <= d2 && d0 <= d3)
      {
        point.X = rectangle.Left;
      }
      else if (d1 <= d2 && d1 <= d3)
      {
        point.X = rectangle.Right;
      }
      else if (d2 <= d3)
      {
        point.Y = rectangle.Top;
      }
      else
      {
        point.Y = rectangle.Bottom;
      }

      return point;
    }

    public static Point ClosestPointIn(this Rectangle rectangle, Point point)
    {
      if (point.X < rectangle.Left) point.X = rectangle.Left;
      else if (point.X > rectangle.Right) point.X = rectangle.Right;
      if (point.Y < rectangle.Top) point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom) point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Returns the closest point on the perimeter of a rectangle.
    /// This means that once the X coordinate lies within the rectangle,
    /// the point is either moved to the left or right edge, whichever is closest.
    /// If the point lies in the middle of the rectangle, it is moved to one
    /// of the four edges, whichever is closest.
    /// </summary>
    /// <param name="rectangle">Rectangle to consider.</param>
    /// <param name="point">Point to find.</param>
    /// <returns>A PointF on the perimeter of the rectangle.</returns>
    /// <since>5.1</since>
    public static PointF ClosestPointOn(this RectangleF rectangle, PointF point)
    {
      if (point.X < rectangle.Left) point.X = rectangle.Left;
      else if (point.X > rectangle.Right) point.X = rectangle.Right;
      if (point.Y < rectangle.Top) point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom) point.Y = rectangle.Bottom;

      var d0 = Math.Abs(point.X - rectangle.Left);
      var d1 = Math.Abs(point.X - rectangle.Right);
      var d2 = Math.Abs(point.Y - rectangle.Top);
      var d3 = Math.Abs(point.Y - rectangle.Bottom);

      // Same tie order as the integer version: Left, Right, Top, Bottom.
      if (d0 <= d1 && d0 <= d2 && d0 <= d3)
      {
        point.X = rectangle.Left;
      }
      else if (d1 <= d2 && d1 <= d3)
      {
        point.X = rectangle.Right;
      }
      else if (d2 <= d3)
      {
        point.Y = rectangle.Top;
      }
      else
      {
        point.Y = rectangle.Bottom;
      }

      return point;
    }

    /// <summary>
    /// Returns the closest point inside (or on the perimeter) of a rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to consider.</param>
    /// <param name="point">Point to find.</param>
    /// <returns>A PointF inside the rectangle.</returns>
    /// <since>5.1</since>
    public static PointF ClosestPointIn(this RectangleF rectangle, PointF point)
    {
      if (point.X < rectangle.Left) point.X = rectangle.Left;
      else if (point.X > rectangle.Right) point.X = rectangle.Right;
      if (point.Y < rectangle.Top) point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom) point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Makes the rectangle's Width and Height positive.
    /// </summary>
    /// <param name="rectangle">The rectangle to update.</param>
    /// <returns>A rectangle with positive Width and Height.</returns>
    /// <since>5.1</since>
    public static Rectangle MakeIncreasing(this Rectangle rectangle)
    {
      if (rectangle.Width < 0)
      {
        // Width is made positive first, and X is then shifted by the new width. For example, X 10
        // and Width -4 become X 6 and Width 4, so the same span is kept.
        rectangle.Width = Math.Abs(rectangle.Width);
        rectangle.X = rectangle.X - rectangle.Width;
      }

      if (rectangle.Height < 0)
      {
        rectangle.Height = Math.Abs(rectangle.Height);
        rectangle.Y = rectangle.Y - rectangle.Height;
      }

      return rectangle;
    }

    /// <summary>
    /// Makes the rectangle's Width and Height positive.
    /// </summary>
    /// <param name="rectangle">The rectangle to update.</param>
    /// <returns>A rectangle with positive Width and Height.</returns>
    /// <since>5.1</since>
    public static RectangleF MakeIncreasing(this RectangleF rectangle)
    {
      if (rectangle.Width < 0f)
      {
        // Same order as the integer version: the absolute width is stored before X is shifted by
        // it.
        rectangle.Width = Math.Abs(rectangle.Width);
        rectangle.X = rectangle.X - rectangle.Width;
      }

      if (rectangle.Height < 0f)
      {
        rectangle.Height = Math.Abs(rectangle.Height);
        rectangle.Y = rectangle.Y - rectangle.Height;
      }

      return rectangle;
    }

    /// <summary>
    /// Tests the farthest point from a rectangle.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <param name="point">The point to consider.</param>
    /// <returns>A corner of the rectangle.</returns>
    /// <since>5.1</since>
    public static Point FurthestPoint(this Rectangle rectangle, Point point)
    {
      var m0 = rectangle.X + (double)rectangle.Width * 0.5;
      var m1 = rectangle.Y + (double)rectangle.Height * 0.5;

      // A point exactly on the midline counts as the right or bottom half, so the Left or Top
      // corner is returned. The comparison runs in double so odd integer widths do not truncate
      // the midpoint.
      var x = point.X < m0 ? rectangle.Right : rectangle.Left;
      var y = point.Y < m1 ? rectangle.Bottom : rectangle.Top;
      return new Point(x, y);
    }



    /// <summary>
    /// Tests the farthest point from a rectangle.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <param name="point">The point to consider.</param>
    /// <returns>A corner of the rectangle.</returns>
    /// <since>5.1</since>
    public static PointF FurthestPoint(this RectangleF rectangle, PointF point)
    {
      var m0 = rectangle.X + rectangle.Width * 0.5f;
      var m1 = rectangle.Y + rectangle.Height * 0.5f;

      // The corner on the opposite side of each midline is the farthest one from the point.
      var x = point.X < m0 ? rectangle.Right : rectangle.Left;
      var y = point.Y < m1 ? rectangle.Bottom : rectangle.Top;
      return new PointF(x, y);
    }

    public static double DistanceTo(this Rectangle rectangle, Point point)
    {
      var cast0 = (RectangleF)rectangle;
      var cast1 = (PointF)point;
      return DistanceTo(cast0, cast1);
    }

    public static double DistanceTo(this Rectangle rectangle, PointF point)
    {
      return DistanceTo((RectangleF)rectangle, point);
    }

    public static double DistanceTo(this RectangleF rectangle, PointF point)
    {
      // Points inside the rectangle clamp to themselves, so they get a distance of 0 rather than
      // the distance to the edge.
      var test = rectangle.ClosestPointIn(point);
      return test.DistanceTo(point);
    }

    /// <summary>
    /// Calculates the shortest distance between the edge of the first rectangle and the edge of the second rectangle.
    /// </summary>
    /// <param name="rectangle">The first rectangle.</param>
    /// <param name="other">The second rectangle.</param>
    /// <returns>The shortest distance. This will be zero if the two rectangles intersect.</returns>
    /// <since>5.1</since>
    public static double DistanceTo(this RectangleF rectangle, RectangleF other)
    {
      var dx = 0.0;
      var dy = 0.0;

      // Each axis gap is zero when the spans overlap. For example, gaps of 3 and 4 give a distance
      // of 5, and overlapping rectangles give 0.
      if (rectangle.Right < other.Left) dx = other.Left - rectangle.Right;
      else if (rectangle.Left > other.Right) dx = rectangle.Left - other.Right;

      if (rectangle.Bottom < other.Top) dy = other.Top - rectangle.Bottom;
      else if (rectangle.Top > other.Bottom) dy = rectangle.Top - other.Bottom;

      return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Returns a new rectangle based on this rectangle but scaled relative to the center of this rectangle.
    /// </summary>
    /// <param name="rectangle">The input rectangle.</param>
    /// <param name="factor">The scale factor.</param>
    /// <returns>The scale rectangle, centered around the input rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF Scale(this RectangleF rectangle, float factor)
    {
      // A factor of exactly 1 returns the input as is, avoiding a round trip through the centre. A
      // negative factor passes a negated size to FromCenter.
      if (factor.Equals(1.0f))
      {
        return rectangle;
      }

      return RectangleF.FromCenter(rectangle.Center, factor * rectangle.Size);
    }

    /// <summary>
    /// Returns a new rectangle which has been aligned along the specified edge.
    /// </summary>
    /// <param name="rectangle">The rectangle to align.</param>
    /// <param name="edge">The edge to which to align.</param>
    /// <param name="coordinate">The coordinate to modify.</param>
    /// <returns>The aligned rectangle.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">Edge is invalid.</exception>
    /// <since>5.1</since>
    public static RectangleF Align(this RectangleF rectangle, RectangleEdge edge, float coordinate)
    {
      // Absolute sizes keep the result non-negative. Only the coordinate for the chosen edge
      // changes; the other axis stays where it was.
      var w = Math.Abs(rectangle.Width);
      var h = Math.Abs(rectangle.Height);
      var x = rectangle.Left;
      var y = rectangle.Top;

      switch (edge)
      {
        case RectangleEdge.Left:
          x = coordinate;
          break;
        case RectangleEdge.Top:
          y = coordinate;
          break;
        case RectangleEdge.Right:
          x = coordinate - w;
          break;
        case RectangleEdge.Bottom:
          y = coordinate - h;
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unrecognised rectangle edge: {edge}");
      }

      return new RectangleF(x, y, w, h);
    }

    /// <summary>
    /// Returns a new rectangle which is translated by some amount in the XY plane.
    /// </summary>
    /// <param name="rectangle">Rectangle to modify.</param>
    /// <param name="dx">Amount to move along the X axis.</param>
    /// <param name="dy">Amount to move along the Y axis.</param>
    /// <returns>The translated rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle Move(this Rectangle rectangle, int dx, int dy)
    {
      return new Rectangle(rectangle.X + dx, rectangle.Y + dy, rectangle.Width, rectangle.Height);
    }

    /// <summary>
    /// Returns a new rectangle which has been translated by some amount in the XY plane.
    /// </summary>
    /// <param name="rectangle">Input rectangle to modify.</param>
    /// <param name="dx">Amount to move along the X axis.</param>
    /// <param name="dy">Amount to move along the Y axis.</param>
    /// <returns>The translated rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF Move(this RectangleF rectangle, float dx, float dy)
    {
      return new RectangleF(rectangle.X + dx, rectangle.Y + dy, rectangle.Width, rectangle.Height);
    }

    /// <summary>
    /// Returns a new rectangle identical to this one but placed squarely above it.
    /// </summary>
    /// <param name="rectangle">Rectangle to modify.</param>
    /// <returns>A copy of the input rectangle, translated up by its height.</returns>
    /// <since>5.1</since>
    public static RectangleF Up(this RectangleF rectangle)
    {
      return Move(rectangle, 0f, -rectangle.Height);
    }

    /// <summary>
    /// Returns a new rectangle identical to this one but placed squarely below it.
    /// </summary>
    /// <param name="rectangle">Rectangle to modify.</param>
    /// <returns>A copy of the input rectangle, translated down by its height.</returns>
    /// <since>5.1</since>
    public static RectangleF Down(this RectangleF rectangle)
    {
      return Move(rectangle, 0f, rectangle.Height);
    }

    /// <summary>
    /// Returns a new rectangle identical to this one but placed squarely to the left of it.
    /// </summary>
    /// <param name="rectangle">Rectangle to modify.</param>
    /// <returns>A copy of the input rectangle, translated left by its width.</returns>
    /// <since>5.1</since>
    public static RectangleF Left(this RectangleF rectangle)
    {
      return Move(rectangle, -rectangle.Width, 0f);
    }

    /// <summary>
    /// Returns a new rectangle identical to this one but placed squarely to the right of it.
    /// </summary>
    /// <param name="rectangle">Rectangle to modify.</param>
    /// <returns>A copy of the input rectangle, translated right by its width.</returns>
    /// <since>5.1</since>
    public static RectangleF Right(this RectangleF rectangle)
    {
      return Move(rectangle, rectangle.Width, 0f);
    }

    /// <summary>
    /// Moves a rectangle so it fits inside the Boundary rectangle, but doesn't
    /// alter the size of the initial rectangle.
    /// </summary>
    /// <param name="rectangle">The intial rectangle.</param>
    /// <param name="boundary">The boundary rectangle.</param>
    /// <returns>The moved rectangle.</returns>
    public static Rectangle MoveInto(this Rectangle rectangle, Rectangle boundary)
    {
      var u = rectangle.Left;
      var v = rectangle.Top;

      // When the rectangle is larger than the boundary, the left and top sides win: the rectangle
      // is pinned there and overflows on the right or bottom.
      if (u < boundary.Left) u = boundary.Left;
      else if (rectangle.Right > boundary.Right) u = boundary.Right - Math.Abs(rectangle.Width);

      if (v < boundary.Top) v = boundary.Top;
      else if (rectangle.Bottom > boundary.Bottom) v = boundary.Bottom - Math.Abs(rectangle.Height);

      return new Rectangle(u, v, Math.Abs(rectangle.Width), Math.Abs(rectangle.Height));
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="amount">Amount to inflate.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle AdjustSides(this Rectangle rectangle, int amount)
    {
      return AdjustSides(rectangle, amount, amount, amount, amount);
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="horizontal">Amount to inflate horizontally.</param>
    /// <param name="vertical">Amount to inflate vertically.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle AdjustSides(this Rectangle rectangle, int horizontal, int vertical)
    {
      return AdjustSides(rectangle, horizontal, vertical, horizontal, vertical);
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="left">Amount to inflate left.</param>
    /// <param name="top">Amount to inflate top.</param>
    /// <param name="right">Amount to inflate right.</param>
    /// <param name="bottom">Amount to inflate bottom.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle AdjustSides(this Rectangle rectangle, int left, int top, int right, int bottom)
    {
      var x0 = rectangle.Left - left;
      var y0 = rectangle.Top - top;
      var x1 = rectangle.Right + right;
      var y1 = rectangle.Bottom + bottom;
      return Rectangle.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="amount">Amount to inflate.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF AdjustSides(this RectangleF rectangle, float amount)
    {
      return AdjustSides(rectangle, amount, amount, amount, amount);
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="horizontal">Amount to inflate horizontally.</param>
    /// <param name="vertical">Amount to inflate vertically.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF AdjustSides(this RectangleF rectangle, float horizontal, float vertical)
    {
      return AdjustSides(rectangle, horizontal, vertical, horizontal, vertical);
    }

    /// <summary>
    /// Returns a new rectangle which has been inflated.
    /// </summary>
    /// <param name="rectangle">Rectangle to inflate.</param>
    /// <param name="left">Amount to inflate left.</param>
    /// <param name="top">Amount to inflate top.</param>
    /// <param name="right">Amount to inflate right.</param>
    /// <param name="bottom">Amount to inflate bottom.</param>
    /// <returns>A larger rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF AdjustSides(this RectangleF rectangle, float left, float top, float right, float bottom)
    {
      var x0 = rectangle.Left - left;
      var y0 = rectangle.Top - top;
      var x1 = rectangle.Right + right;
      var y1 = rectangle.Bottom + bottom;
      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Returns a side of a rectangle as a line.
    /// </summary>
    /// <param name="rectangle">Parent rectangle.</param>
    /// <param name="edge">Side to extract.</param>
    /// <param name="clockwise">Direction of line.</param>
    /// <returns>The corresponding side as a line, or an empty line if the edge is not valid.</returns>
    /// <since>5.1</since>
    public static LineF Edge(this RectangleF rectangle, RectangleEdge edge, bool clockwise)
    {
      // Clockwise is taken in y-down screen space: top runs left to right and right runs top to
      // bottom.
      switch (edge)
      {
        case RectangleEdge.Left:
          return clockwise ? new LineF(rectangle.BottomLeft, rectangle.TopLeft) : new LineF(rectangle.TopLeft, rectangle.BottomLeft);

        case RectangleEdge.Right:
          return clockwise ? new LineF(rectangle.TopRight, rectangle.BottomRight) : new LineF(rectangle.BottomRight, rectangle.TopRight);

        case RectangleEdge.Top:
          return clockwise ? new LineF(rectangle.TopLeft, rectangle.TopRight) : new LineF(rectangle.TopRight, rectangle.TopLeft);

        case RectangleEdge.Bottom:
          return clockwise ? new LineF(rectangle.BottomRight, rectangle.BottomLeft) : new LineF(rectangle.BottomLeft, rectangle.BottomRight);

        default:
          return new LineF();
      }
    }

    /// <summary>
    /// Returns a rectangle which is the result of a blend between this rectangle and a target.
    /// </summary>
    /// <param name="rectangle">The first rectangle.</param>
    /// <param name="target">The second rectangle.</param>
    /// <param name="motion">The blend parameter. (0.0 means the rectangle is the same as the target, 1.0 means no change).</param>
    /// <returns>A rectangle which is in between the two.</returns>
    public static RectangleF Interpolate(this RectangleF rectangle, RectangleF target, float motion)
    {
      // A motion of 1 returns this rectangle and 0 returns the target. Values outside 0 to 1
      // extrapolate beyond the two.
      var t1 = 0.0f + motion;
      var t0 = 1.0f - motion;

      var x0 = t1 * rectangle.Left + t0 * target.Left;
      var y0 = t1 * rectangle.Top + t0 * target.Top;
      var x1 = t1 * rectangle.Right + t0 * target.Right;
      var y1 = t1 * rectangle.Bottom + t0 * target.Bottom;

      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Converts a rectangle to a square that completely encloses the original rectangle.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.Rectangle.</param>
    /// <returns>An Eto.Drawing.Rectangle that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle ToOuterSquare(this Rectangle rectangle)
    {
      var rw = rectangle.Width;
      var rh = rectangle.Height;

      if (rw == rh)
      {
        return rectangle;
      }

      // dw is recomputed inside each branch, so this first value is never used.
      var dw = rh - rw;

      if (rw < rh)
      {
        dw = rh - rw;
        // Integer halving gives any odd pixel to the right side. A difference of 5 widens the left
        // by 2 and the right by 3.
        var dw0 = dw / 2;
        var dw1 = dw - dw0;

        return Rectangle.FromSides(rectangle.Left - dw0, rectangle.Top, rectangle.Right + dw1, rectangle.Bottom);
      }

      else
      {
        dw = rw - rh;
        // An odd difference adds the extra pixel at the bottom. A difference of 5 extends the top
        // by 2 and the bottom by 3.
        var dh0 = dw / 2;
        var dh1 = dw - dh0;

        return Rectangle.FromSides(rectangle.Left, rectangle.Top - dh0, rectangle.Right, rectangle.Bottom + dh1);
      }
    }

    /// <summary>
    /// Converts a rectangle to a square that completely encloses the original rectangle.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.RectangleF.</param>
    /// <returns>An Eto.Drawing.RectangleF that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF ToOuterSquare(this RectangleF rectangle)
    {
      var rw = rectangle.Width;
      var rh = rectangle.Height;

      if (rw == rh)
      {
        return rectangle;
      }

      if (rw < rh)
      {
        var dw = rh - rw;
        var dw0 = dw / 2f;
        var dw1 = dw - dw0;

        return RectangleF.FromSides(rectangle.Left - dw0, rectangle.Top, rectangle.Right + dw1, rectangle.Bottom);
      }

      else
      {
        var dw = rw - rh;
        var dh0 = dw / 2f;
        var dh1 = dw - dh0;

        return RectangleF.FromSides(rectangle.Left, rectangle.Top - dh0, rectangle.Right, rectangle.Bottom + dh1);
      }
    }

    /// <summary>
    /// Converts a rectangle to a square that is completely contained inside the original rectangle.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.Rectangle.</param>
    /// <returns>An Eto.Drawing.Rectangle that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle ToInnerSquare(this Rectangle rectangle)
    {
      var rw = rectangle.Width;
      var rh = rectangle.Height;

      if (rw == rh)
      {
        return rectangle;
      }

      if (rw < rh)
      {
        var dh = rh - rw;
        // An odd difference removes the extra pixel from the bottom. A difference of 5 trims the
        // top by 2 and the bottom by 3.
        var dh0 = dh / 2;
        var dh1 = dh - dh0;

        return Rectangle.FromSides(rectangle.Left, rectangle.Top + dh0, rectangle.Right, rectangle.Bottom - dh1);
      }
      else
      {
        var dw = rw - rh;
        var dw0 = dw / 2;
        var dw1 = dw - dw0;

        return Rectangle.FromSides(rectangle.Left + dw0, rectangle.Top, rectangle.Right - dw1, rectangle.Bottom);
      }
    }

    /// <summary>
    /// Converts a rectangle to a square that is completely contained inside the original rectangle.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.RectangleF.</param>
    /// <returns>An Eto.Drawing.RectangleF that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF ToInnerSquare(this RectangleF rectangle)
    {
      var rw = rectangle.Width;
      var rh = rectangle.Height;

      if (rw == rh)
      {
        return rectangle;
      }

      else if (rw < rh)
      {
        var dh = rh - rw;
        var dh0 = dh / 2f;
        var dh1 = dh - dh0;

        return RectangleF.FromSides(rectangle.Left, rectangle.Top + dh0, rectangle.Right, rectangle.Bottom - dh1);
      }
      else
      {
        var dw = rw - rh;
        var dw0 = dw / 2f;
        var dw1 = dw - dw0;

        return RectangleF.FromSides(rectangle.Left + dw0, rectangle.Top, rectangle.Right - dw1, rectangle.Bottom);
      }
    }
    /// <summary>
    /// Converts a rectangle to a rectangle that is completely contained inside the original rectangle and conforms
    /// to an input width by height ratio.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.Rectangle.</param>
    /// <param name="ratio">Ratio of the desired inner rectangle.</param>
    /// <returns>An Eto.Drawing.Rectangle that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle ToInnerRectangle(this Rectangle rectangle, Size ratio)
    {
      if (ratio.Width == 0 || ratio.Height == 0)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      var rxr = rectangle.Width / (float) ratio.Width;
      var ryr = rectangle.Height / (float) ratio.Height;

      var left = rectangle.Left;
      var right = rectangle.Right;
      var top = rectangle.Top;
      var bottom = rectangle.Bottom;

      // Compares how many ratio units fit along each axis. The tighter axis keeps its full length
      // and the other axis is reduced and centred. For example, a 200x100 rectangle with ratio 1x1
      // gives rxr 200 and ryr 100, so the width becomes 100 and is centred on MiddleX.
      if (rxr <= ryr)
      {
        var h = ratio.Height * rxr;
        // Truncating the half height to an int can put the result one pixel off centre. The Max
        // and Min lines below keep it inside the original.
        top = rectangle.MiddleY - (int)(h / 2);
        bottom = top + (int)h;

        top = Math.Max(top, rectangle.Top);
        bottom = Math.Min(bottom, rectangle.Bottom);
      }

      else
      {
        var w = ratio.Width * ryr;
        left = rectangle.MiddleX - (int)(w / 2);
        right = left + (int)w;

        left = Math.Max(left, rectangle.Left);
        right = Math.Min(right, rectangle.Right);
      }

      return Rectangle.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Converts a rectangle to a rectangle that is completely contained inside the original rectangle and conforms
    /// to an input width by height ratio.
    /// </summary>
    /// <param name="rectangle">An Eto.Drawing.RectangleF.</param>
    /// <param name="ratio">The width by height ratio for the input rectangle.</param>
    /// <returns>An Eto.Drawing.RectangleF that represents the converted rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF ToInnerRectangle(this RectangleF rectangle, SizeF ratio)
    {
      if (ratio.Width == 0 || ratio.Height == 0)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      var rxr = rectangle.Width / ratio.Width;
      var ryr = rectangle.Height / ratio.Height;

      var left = rectangle.Left;
      var right = rectangle.Right;
      var top = rectangle.Top;
      var bottom = rectangle.Bottom;

      // Same axis choice as the integer version. The clamps guard against float rounding pushing
      // an edge past the original.
      if (rxr <= ryr)
      {
        var h = ratio.Height * rxr;
        top = rectangle.MiddleY - h / 2;
        bottom = top + h;

        top = Math.Max(top, rectangle.Top);
        bottom = Math.Min(bottom, rectangle.Bottom);
      }

      else
      {
        var w = ratio.Width * ryr;
        left = rectangle.MiddleX - w / 2;
        right = left + w;

        left = Math.Max(left, rectangle.Left);
        right = Math.Min(right, rectangle.Right);
      }

      return RectangleF.FromSides(left, top, right, bottom);
    }


    public static RectangleF ToOuterRectangle(this RectangleF rectangle, SizeF ratio)
    {
      if (ratio.Width == 0 || ratio.Height == 0)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      var rxr = rectangle.Width / ratio.Width;
      var ryr = rectangle.Height / ratio.Height;

      // The larger scale makes the ratio cover both dimensions. For example, a 200x100 rectangle
      // with ratio 1x1 gives s = 200 and a 200x200 result centred on the input.
      var s = Math.Max(rxr, ryr);

      ratio *= s;

      return RectangleF.FromCenter(rectangle.Center, ratio);
    }

    /// <summary>
    /// Calculates the area encompased by a rectangle.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <returns>The area of the rectangle.</returns>
    /// <since>5.1</since>
    public static float Area(this RectangleF rectangle)
    {
      return Math.Abs(rectangle.Width) * Math.Abs(rectangle.Height);
    }

    /// <summary>
    /// Calculates the perimeter of a rectangle.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <returns>The perimeter length.</returns>
    /// <since>5.1</since>
    public static float Perimeter(this RectangleF rectangle)
    {
      return (2 * Math.Abs(rectangle.Width)) + (2 * Math.Abs(rectangle.Height));
    }

    /// <summary>
    /// Returns a pair of rectangles by splitting a <see cref="Rectangle"/> vertically.
    /// </summary>
    /// <param name="rectangle">The rectangle to split.</param>
    /// <param name="x">The split point.</param>
    /// <param name="left">Left side.</param>
    /// <param name="right">Right side.</param>
    /// <since>5.1</since>
    public static void SplitHorizontal(this Rectangle rectangle, int x, out Rectangle left, out Rectangle right)
    {
      // The split point is clipped to the rectangle, so neither part can get a negative width.
      x = x.Clip(rectangle.Left, rectangle.Right);

      left = Rectangle.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      right = Rectangle.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Returns a pair of rectangles by splitting a <see cref="RectangleF"/> vertically.
    /// </summary>
    /// <param name="rectangle">The rectangle to split.</param>
    /// <param name="x">The split point.</param>
    /// <param name="left">Left side.</param>
    /// <param name="right">Right side.</param>
    /// <since>5.1</since>
    public static void SplitHorizontal(this RectangleF rectangle, float x, out RectangleF left, out RectangleF right)
    {
      x = x.Clip(rectangle.Left, rectangle.Right);

      left = RectangleF.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      right = RectangleF.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Returns a pair of rectangles by splitting a <see cref="Rectangle"/> horizontally.
    /// </summary>
    /// <param name="rectangle">The rectangle to split.</param>
    /// <param name="y">The split point.</param>
    /// <param name="above">Upper side.</param>
    /// <param name="below">Lower side.</param>
    /// <since>5.1</since>
    public static void SplitVertical(this Rectangle rectangle, int y, out Rectangle above, out Rectangle below)
    {
      y = y.Clip(rectangle.Top, rectangle.Bottom);

      above = Rectangle.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y);
      below = Rectangle.FromSides(rectangle.Left, y, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Returns a pair of rectangles by splitting a <see cref="RectangleF"/> horizontally.
    /// </summary>
    /// <param name="rectangle">The rectangle to split.</param>
    /// <param name="y">The split point.</param>
    /// <param name="above">Upper side.</param>
    /// <param name="below">Lower side.</param>
    /// <since>5.1</since>
    public static void SplitVertical(this RectangleF rectangle, float y, out RectangleF above, out RectangleF below)
    {
      y = y.Clip(rectangle.Top, rectangle.Bottom);

      above = RectangleF.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y);
      below = RectangleF.FromSides(rectangle.Left, y, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Returns a triplet of rectangles by splitting a <see cref="RectangleF"/> horizontally.
    /// </summary>
    /// <param name="rectangle">The rectangle to split.</param>
    /// <param name="y0">The first split point.</param>
    /// <param name="y1">The second split point.</param>
    /// <param name="above">Upper side.</param>
    /// <param name="middle">Middle part.</param>
    /// <param name="below">Lower side.</param>
    /// <since>5.1</since>
    public static void SplitVertical(this RectangleF rectangle, float y0, float y1, out RectangleF above, out RectangleF middle, out RectangleF below)
    {
      // Each split point is clipped on its own, so both stay inside the rectangle. Their order
      // relative to each other is not adjusted.
      y0 = y0.Clip(rectangle.Top, rectangle.Bottom);
      y1 = y1.Clip(rectangle.Top, rectangle.Bottom);

      above = RectangleF.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y0);
      middle = RectangleF.FromSides(rectangle.Left, y0, rectangle.Right, y1);
      below = RectangleF.FromSides(rectangle.Left, y1, rectangle.Right, rectangle.Bottom);
    }

    public static Point[] Corners(this Rectangle rectangle)
    {
      // Corners run bottom-left, bottom-right, top-right, top-left.
      return new[]
      {
        new Point(rectangle.Left, rectangle.Bottom),
        new Point(rectangle.Right, rectangle.Bottom),
        new Point(rectangle.Right, rectangle.Top),
        new Point(rectangle.Left, rectangle.Top)
      };
    }

    public static PointF[] Corners(this RectangleF rectangle)
    {
      return new[]
      {
        new PointF(rectangle.Left, rectangle.Bottom),
        new PointF(rectangle.Right, rectangle.Bottom),
        new PointF(rectangle.Right, rectangle.Top),
        new PointF(rectangle.Left, rectangle.Top)
      };
    }

    public static Point Centre(this Rectangle rectangle)
    {
      // Integer division truncates, so a width of 5 puts the centre 2 pixels right of X.
      var x = rectangle.X + rectangle.Width / 2;
      var y = rectangle.Y + rectangle.Height / 2;
      return new Point(x, y);
    }

    public static PointF Centre(this RectangleF rectangle)
    {
      var x = rectangle.X + rectangle.Width / 2f;
      var y = rectangle.Y + rectangle.Height / 2f;
      return new PointF(x, y);
    }

    public static float Radius(this Rectangle rectangle)
    {
      // The radius is half the diagonal, which is the distance from the centre to any corner.
      var c = rectangle.Centre();
      var r = rectangle.TopLeft;
      return c.Distance(r);
    }

    public static float Radius(this RectangleF rectangle)
    {
      var c = rectangle.Centre();
      var r = rectangle.TopLeft;
      return c.Distance(r);
    }

    /// <summary>
    /// Returns the point contained inside a rectangle through a unitized proportion.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <param name="tx">The X value of the unitized proportion.</param>
    /// <param name="ty">The Y value of the unitized proportion.</param>
    /// <returns>The point contained inside the rectangle.</returns>
    /// <since>5.1</since>
    public static PointF PointAt(this Rectangle rectangle, float tx, float ty)
    {
      // tx and ty are not clamped, so values outside 0 to 1 give points outside the rectangle.
      var x = rectangle.X + tx * rectangle.Width;
      var y = rectangle.Y + ty * rectangle.Height;
      return new PointF(x, y);
    }

    /// <summary>
    /// Returns the point contained inside a rectangle through a unitized proportion.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <param name="tx">The X value of the unitized proportion.</param>
    /// <param name="ty">The Y value of the unitized proportion.</param>
    /// <returns>The point contained inside the rectangle.</returns>
    /// <since>5.1</since>
    public static PointF PointAt(this RectangleF rectangle, float tx, float ty)
    {
      var x = rectangle.X + tx * rectangle.Width;
      var y = rectangle.Y + ty * rectangle.Height;
      return new PointF(x, y);
    }

    /// <summary>
    /// Returns the rectangle inside a rectangle through unitized proportions.
    /// </summary>
    /// <param name="rectangle">The rectangle to consider.</param>
    /// <param name="x0">The X value of the first unitized proportion.</param>
    /// <param name="x1">The X value of the second unitized proportion.</param>
    /// <param name="y0">The Y value of the first unitized proportion.</param>
    /// <param name="y1">The Y value of the second unitized proportion.</param>
    /// <returns>The rectangle contained inside the rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleF RectangleAt(this RectangleF rectangle, float x0, float x1, float y0, float y1)
    {
      // Fractions are not clamped or ordered. If x0 > x1, FromSides receives reversed sides.
      x0 = rectangle.X + x0 * rectangle.Width;
      x1 = rectangle.X + x1 * rectangle.Width;
      y0 = rectangle.Y + y0 * rectangle.Height;
      y1 = rectangle.Y + y1 * rectangle.Height;

      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Subdivide a rectangle into a given grid layout.
    /// </summary>
    /// <param name="rectangle">Rectangle to subdivide.</param>
    /// <param name="columns">Number of subdivions in the rectangle's horizontal axis.</param>
    /// <param name="rows">Number of subdivisions in the rectangle's vertical axis.</param>
    /// <returns>The grid cells, column by column.</returns>
    public static RectangleF[] Subdivide(this RectangleF rectangle, int columns, int rows)
    {
      // A count of zero would produce an empty array, and a negative count would fail when the
      // array is allocated, so both are rejected up front.
      if (rows <= 0)
      {
        throw new ArgumentException("Rows count must be strictly positive.");
      }

      if (columns <= 0)
      {
        throw new ArgumentException("Column count must be strictly positive.");
      }

      // Cells are stored column by column, so cell (i, j) sits at index i * rows + j.
      var rxx = new RectangleF[columns * rows];
      var index = 0;

      for (int i = 0; i < columns; i++)
      {
        for (int j = 0; j < rows; j++)
        {
          // Each boundary comes from the same fraction expression used by the neighbouring cell,
          // so adjacent cells share exactly the same edge coordinate with no gaps or overlaps.
          var x0 = rectangle.X + (((i + 0.0f) / (columns)) * rectangle.Width);
          var x1 = rectangle.X + (((i + 1.0f) / (columns)) * rectangle.Width);

          var y0 = rectangle.Y + (((j + 0.0f) / (rows)) * rectangle.Height);
          var y1 = rectangle.Y + (((j + 1.0f) / (rows)) * rectangle.Height);

          rxx[index++] = RectangleF.FromSides(x0, y0, x1, y1);
        }
      }

      return rxx;
    }

    /// <summary>
    /// Returns a new rectangle whose edges are rounded to the closest integer.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <returns>A new rectangle with rounded edges. If the input rectangle already had integer edges, it is returned unchanged.</returns>
    /// <since>5.1</since>
    public static RectangleF Round(this RectangleF rectangle)
    {
      return Round(rectangle, 0);
    }

    /// <summary>
    /// Returns a new rectangle whose edges are rounded to a set number of decimal places.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="decimals">Decimal places to round edges to.</param>
    /// <returns>A new rectangle with rounded edges.</returns>
    /// <since>5.1</since>
    public static RectangleF Round(this RectangleF rectangle, int decimals)
    {
      // Math.Round with a decimals argument uses midpoint-to-even rounding. The float is widened
      // to double first and then narrowed back, so results can still show tiny float error in the
      // last digits.
      var x0 = (float)Math.Round(rectangle.Left, decimals);
      var y0 = (float)Math.Round(rectangle.Top, decimals);
      var x1 = (float)Math.Round(rectangle.Right, decimals);
      var y1 = (float)Math.Round(rectangle.Bottom, decimals);

      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Returns a new size whose width and height are rounded to the closest integer.
    /// </summary>
    /// <param name="size">Size to convert.</param>
    /// <returns>A new size whose dimensions are rounded to the closest integer.</returns>
    /// <since>5.1</since>
    public static SizeF Round(this SizeF size)
    {
      return Round(size, 0);
    }

    /// <summary>
    /// Returns a new size whose width and height are rounded to a given amount of decimal places.
    /// </summary>
    /// <param name="size">Size to convert.</param>
    /// <param name="decimals">Number of decimals to preserve.</param>
    /// <returns>A new size whose dimensions are rounded to a given amount of decimal places.</returns>
    /// <since>5.1</since>
    public static SizeF Round(this SizeF size, int decimals)
    {
      var width = (float)Math.Round(size.Width, decimals);
      var height = (float)Math.Round(size.Height, decimals);
      return new SizeF(width, height);
    }

    /// <summary>
    /// Returns a new rectangle whose edges are rounded outwards to the nearest integer.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <returns>A new rectangle with rounded edges.</returns>
    /// <since>5.1</since>
    public static RectangleF Ceiling(this RectangleF rectangle)
    {
      // Snaps edges outward, so the result always covers the input. For example, Left 0.2 and
      // Right 0.8 become 0 and 1.
      var x0 = (float)Math.Floor(rectangle.Left);
      var x1 = (float)Math.Ceiling(rectangle.Right);
      var y0 = (float)Math.Floor(rectangle.Top);
      var y1 = (float)Math.Ceiling(rectangle.Bottom);

      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Returns a new rectangle whose edges are floored to the nearest integer from the inside.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <returns>A new rectangle whose edges are floored to the nearest integer from the inside.</returns>
    /// <since>5.1</since>
    public static RectangleF Floor(this RectangleF rectangle)
    {
      // Snaps edges inward, which can make a rectangle narrower than one unit collapse to a
      // negative size. For example, Left 0.2 and Right 0.8 become 1 and 0.
      var x0 = (float)Math.Ceiling(rectangle.Left);
      var x1 = (float)Math.Floor(rectangle.Right);
      var y0 = (float)Math.Ceiling(rectangle.Top);
      var y1 = (float)Math.Floor(rectangle.Bottom);

      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Returns a new size whose width and heigh are ceiled to the nearest integer amount.
    /// </summary>
    /// <param name="size">Size to modify.</param>
    /// <returns>A new size whose width and height are ceiled to the nearest integer</returns>
    /// <since>5.1</since>
    public static SizeF Ceiling(this SizeF size)
    {
      return new SizeF((float)Math.Ceiling(size.Width), (float)Math.Ceiling(size.Height));
    }

    /// <summary>
    /// Returns a new size whose width and height are floored to the nearest integer amount.
    /// </summary>
    /// <param name="size">Size to modify.</param>
    /// <returns>A new size whose width and heigh are floored to the nearest integer</returns>
    /// <since>5.1</since>
    public static SizeF Floor(this SizeF size)
    {
      return new SizeF((float)Math.Floor(size.Width), (float)Math.Floor(size.Height));
    }

    /// <summary>
    /// Gets the bounding box of a collection of points.
    /// </summary>
    /// <param name="points">Collection of points.</param>
    /// <returns>A single rectangle encompassing all points in the collection.</returns>
    /// <exception cref="ArgumentNullException">Point collection was null.</exception>
    /// <exception cref="ArgumentException">Point collection was empty.</exception>
    /// <since>5.1</since>
    public static Rectangle BoundingBox(this IEnumerable<Point> points)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      // The sentinels stay inverted if the sequence is empty, and minX > maxX after the loop
      // detects that case without counting the elements.
      var minX = int.MaxValue;
      var maxX = int.MinValue;
      var minY = int.MaxValue;
      var maxY = int.MinValue;

      foreach (var p in points)
      {
        var x = p.X;
        var y = p.Y;

        minX = Math.Min(minX, x);
        maxX = Math.Max(maxX, x);
        minY = Math.Min(minY, y);
        maxY = Math.Max(maxY, y);
      }

      if (minX > maxX)
      {
        throw new ArgumentException("Point collection must contain at least one point.");
      }

      return Rectangle.FromSides(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Gets the bounding box of a collection of points.
    /// </summary>
    /// <param name="points">Collection of points.</param>
    /// <returns>A single rectangle encompassing all points in the collection.</returns>
    /// <exception cref="ArgumentNullException">Point collection was null.</exception>
    /// <exception cref="ArgumentException">Point collection was empty.</exception>
    /// <since>5.1</since>
    public static RectangleF BoundingBox(this IEnumerable<PointF> points)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      // float.MinValue is the most negative float rather than the smallest positive one, so it is
      // a valid starting maximum.
      var minX = float.MaxValue;
      var maxX = float.MinValue;
      var minY = float.MaxValue;
      var maxY = float.MinValue;

      foreach (var p in points)
      {
        var x = p.X;
        var y = p.Y;

        minX = Math.Min(minX, x);
        maxX = Math.Max(maxX, x);
        minY = Math.Min(minY, y);
        maxY = Math.Max(maxY, y);
      }

      if (minX > maxX)
      {
        throw new ArgumentException("Point collection must contain at least one point.");
      }

      return RectangleF.FromSides(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Computes the bounding box of a collection of rectangles.
    /// This is the rectangle which encloses a number of other rectangles.
    /// </summary>
    /// <param name="rectangles">Rectangle collection to consider.</param>
    /// <returns>A single rectangle encompassing all rectangles in the collection.</returns>
    /// <exception cref="ArgumentNullException">Rectangle collection was null.</exception>
    /// <exception cref="ArgumentException">Rectangle collection was empty.</exception>
    /// <since>5.1</since>
    public static Rectangle BoundingBox(this IEnumerable<Rectangle> rectangles)
    {
      if (rectangles == null)
      {
        throw new ArgumentNullException(nameof(rectangles));
      }

      // Uses Right and Bottom for the maxima, so the result encloses each rectangle whole, not
      // just its top-left corners.
      var minX = int.MaxValue;
      var maxX = int.MinValue;
      var minY = int.MaxValue;
      var maxY = int.MinValue;

      foreach (var r in rectangles)
      {
        minX = Math.Min(minX, r.Left);
        maxX = Math.Max(maxX, r.Right);
        minY = Math.Min(minY, r.Top);
        maxY = Math.Max(maxY, r.Bottom);
      }

      if (minX > maxX)
      {
        throw new ArgumentException("Rectangle collection must contain at least one rectangle.");
      }

      return Rectangle.FromSides(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Computes the bounding box of a collection of rectangles.
    /// This is the rectangle which encloses a number of other rectangles.
    /// </summary>
    /// <param name="rectangles">Rectangle collection to consider.</param>
    /// <returns>A single rectangle encompassing all rectangles in the collection.</returns>
    /// <exception cref="ArgumentNullException">Rectangle collection was null.</exception>
    /// <exception cref="ArgumentException">Rectangle collection was empty.</exception>
    /// <since>5.1</since>
    public static RectangleF BoundingBox(this IEnumerable<RectangleF> rectangles)
    {
      if (rectangles == null)
      {
        throw new ArgumentNullException(nameof(rectangles));
      }

      var minX = float.MaxValue;
      var maxX = float.MinValue;
      var minY = float.MaxValue;
      var maxY = float.MinValue;

      foreach (var r in rectangles)
      {
        minX = Math.Min(minX, r.Left);
        maxX = Math.Max(maxX, r.Right);
        minY = Math.Min(minY, r.Top);
        maxY = Math.Max(maxY, r.Bottom);
      }

      if (minX > maxX)
      {
        throw new ArgumentException("Rectangle collection must contain at least one rectangle.");
      }

      return RectangleF.FromSides(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Converts a RectangleF to a Rectangle.
    /// </summary>
    /// <param name="rectangle">The Eto.Drawing.RectangleF to convert.</param>
    /// <returns>A Eto.Drawing.Rectangle.</returns>
    /// <since>5.1</since>
    public static Rectangle ToRectangle(this RectangleF rectangle)
    {
      // Convert.ToInt32 rounds to the nearest integer, sending midpoints to the even value: 2.5
      // becomes 2 and 3.5 becomes 4. It throws OverflowException for values outside the int range.
      // Each side is rounded on its own, so the width can change by one.
      var x0 = Convert.ToInt32(rectangle.Left);
      var y0 = Convert.ToInt32(rectangle.Top);
      var x1 = Convert.ToInt32(rectangle.Right);
      var y1 = Convert.ToInt32(rectangle.Bottom);

      return Rectangle.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Converts a rectangle to a Rhino rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <returns>A Rhino rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleGeometry ToRectangle3d(this Rectangle rectangle)
    {
      return ToRectangle3d((RectangleF)rectangle);
    }

    /// <summary>
    /// Converts a rectangle to a Rhino rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <returns>A Rhino rectangle.</returns>
    /// <since>5.1</since>
    public static RectangleGeometry ToRectangle3d(this RectangleF rectangle)
    {
      // The plane's Y axis points along negative world Y, so the screen's downward y maps to
      // downward world y. A screen rectangle with Top 10 and Bottom 30 therefore spans world y
      // from -10 to -30.
      var plane = new Plane(Point3d.Origin, Vector3d.XAxis, -Vector3d.YAxis);
      return new RectangleGeometry(plane, new Interval(rectangle.Left, rectangle.Right), new Interval(rectangle.Top, rectangle.Bottom));
    }

    /// <summary>
    /// Converts a rectangle to a rounded rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="radii">Radius of the rounded corners.</param>
    /// <returns>A rpath representing the rounded rectangle.</returns>
    /// <since>5.1</since>
    public static GraphicsPath ToRoundedRectangle(this Rectangle rectangle, int radii)
    {
      return rectangle.ToRoundedRectangle(new CornerRadii(radii));
    }

    /// <summary>
    /// Converts a rectangle to a rounded rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="radii">Radii of the rounded corners.</param>
    /// <returns>A rpath representing the rounded rectangle.</returns>
    /// <since>5.1</since>
    public static GraphicsPath ToRoundedRectangle(this Rectangle rectangle, CornerRadii radii)
    {
      return ((RectangleF)rectangle).ToRoundedRectangle(radii);
    }

    /// <summary>
    /// Converts a rectangle to a rounded rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="radii">Radius of the rounded corners.</param>
    /// <returns>A rpath representing the rounded rectangle.</returns>
    /// <since>5.1</since>
    public static GraphicsPath ToRoundedRectangle(this RectangleF rectangle, float radii)
    {
      return rectangle.ToRoundedRectangle(new CornerRadii(radii));
    }

    /// <summary>
    /// Converts a rectangle to a rounded rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="radii">Radii of the rounded corners.</param>
    /// <returns>A rpath representing the rounded rectangle.</returns>
    /// <since>5.1</since>
    public static GraphicsPath ToRoundedRectangle(this RectangleF rectangle, CornerRadii radii)
    {
      // With no rounding at all, a plain rectangle path is returned and the arc construction is
      // skipped entirely.
      if (radii.AllZero)
      {
        var path = new GraphicsPath();
        path.AddRectangle(rectangle);
        return path;
      }

      // In this screen space y grows downward. Arc angles follow that convention, starting at 180
      // for the top-left corner and moving clockwise through 270, 0 and 90, each with a sweep of
      // 90.
      var w = rectangle.Width;
      var h = rectangle.Height;
      var x0 = rectangle.Left;
      var x1 = rectangle.Right;
      var y0 = rectangle.Top;
      var y1 = rectangle.Bottom;

      var rut = radii.UpperLeft;
      var rur = radii.UpperRight;
      var rlr = radii.LowerRight;
      var rll = radii.LowerLeft;

      // shrink the radii so adjacent corners fit along each side
      AdjustNumbers(w, ref rut, ref rur);
      // Each radius belongs to one horizontal pair and one vertical pair, so it can be reduced
      // twice. Because AdjustNumbers only ever shrinks values, a later call cannot break a pair
      // that an earlier call already made fit.
      AdjustNumbers(w, ref rlr, ref rll);
      AdjustNumbers(h, ref rut, ref rll);
      AdjustNumbers(h, ref rur, ref rlr);

      // creates me a rectangle with slightly rounded corners
      var r = new GraphicsPath();

      // starting corner top-left
      if (rut > 1e-12)
        r.AddArc(x0, y0, 2 * rut, 2 * rut, 180, 90);

      // top edge
      if (rut + rur < w)
        r.AddLine(x0 + rut, y0, x1 - rur, y0);

      // top right corner
      if (rur > 1e-12)
        r.AddArc(x1 - (2 * rur), y0, 2 * rur, 2 * rur, 270, 90);

      // right edge
      if (rur + rlr < h)
        r.AddLine(x1, y0 + rur, x1, y1 - rlr);

      // bottom right corner
      if (rlr > 1e-12)
        r.AddArc(x1 - (2 * rlr), y1 - (2 * rlr), 2 * rlr, 2 * rlr, 0, 90);

      // bottom edge
      if (rlr + rll < w)
        r.AddLine(x1 - rlr, y1, x0 + rll, y1);

      // bottom left corner
      if (rll > 1e-12)
        r.AddArc(x0, y1 - (2 * rll), 2 * rll, 2 * rll, 90, 90);

      // left edge
      if (rlr + rll < w)
        r.AddLine(x0, y1 - rll, x0, y0 + rut);

      // Closing the figure joins the last segment back to the start of the top-left arc. Segments
      // that were skipped because their length is zero are bridged this way too.
      r.CloseFigure();

      return r;
    }

    /// <summary>
    /// Shrinks a pair of corner radii that share one side so that their sum fits within limit,
    /// keeping their proportions. For example, with limit 10, u 8 and v 4 the sum is 12, so u
    /// becomes 10 * 8 / 12 ≈ 6.67 and v becomes 10 - 6.67 ≈ 3.33. If the pair already fits, both
    /// values are returned untouched, including their signs. Every other path writes back
    /// non-negative values.
    /// </summary>
    private static void AdjustNumbers(float limit, ref float u, ref float v)
    {
      var uu = Math.Abs(u);
      var vv = Math.Abs(v);
      var ss = uu + vv;
      // Returns early when the pair already fits, so this method only ever reduces radii and never
      // grows them.
      if (ss <= limit)
      {
        return;
      }

      // A near-zero partner would make the proportional split push almost all of the length onto
      // one side. Instead it is zeroed and the other radius is capped at the full limit.
      if (uu < 1e-12)
      {
        u = 0f;
        v = Math.Min(vv, limit);
        return;
      }

      if (vv < 1e-12)
      {
        u = Math.Min(uu, limit);
        v = 0f;
        return;
      }

      // v is computed as limit - u rather than by its own ratio, so the pair always sums to
      // exactly limit despite float rounding.
      u = limit * (uu / ss);
      v = limit - u;
    }

    /// <summary>
    /// Creates a path representing a rectangle where only one edge has been
    /// rounded.
    /// </summary>
    /// <param name="rectangle">The base rectangle on whose edge a rounded rectangle will be erected.</param>
    /// <param name="radius">The rounded corners' radius.</param>
    /// <param name="thickness">The artificial depth of the rectangle. Preferably this has to be smaller than the radius.</param>
    /// <param name="edge">Edge to which the rounded rectangle will be added.</param>
    /// <returns>A closed path, which can be used with a <see cref="GraphicsPath"/> to draw the figure
    /// or to indirectly produce a region. Null if the rectangle has no positive width or height.</returns>
    public static GraphicsPath ToRoundedEdge(this RectangleF rectangle, float radius, float thickness, RectangleEdge edge)
    {
      // Returns null rather than throwing for a zero or negative width or height, so callers must
      // check the result before drawing.
      var w = rectangle.Width;
      var h = rectangle.Height;
      if (w <= 0 || h <= 0) return null;

      var s0 = rectangle.X;    // X coordinate of left hand side
      var s1 = rectangle.Right;  // X coordinate of right hand side
      var t0 = rectangle.Y;    // Y coordinate of top side
      var t1 = rectangle.Bottom;   // Y coordinate of bottom side
      var r = radius;
      var d = thickness;
      var r2 = r + d;

      // P1 to P8 trace the outline in order. Each line is followed by an arc to the next point,
      // and the eight segments alternate between straight lines and quarter-round corners.
      PointF P1, P2, P3, P4, P5, P6, P7, P8;

      switch (edge)
      {
        case RectangleEdge.Left:
          P1 = new PointF(s0, t1 - r);
          P2 = new PointF(s0, t0 + r);
          P3 = new PointF(s0 + r, t0);
          P4 = new PointF(s0 + r2, t0);
          P5 = new PointF(s0 + d, t0 + r);
          P6 = new PointF(s0 + d, t1 - r);
          P7 = new PointF(s0 + r2, t1);
          P8 = new PointF(s0 + r, t1);
          break;
        case RectangleEdge.Top:
          P1 = new PointF(s0 + r, t0);
          P2 = new PointF(s1 - r, t0);
          P3 = new PointF(s1, t0 + r);
          P4 = new PointF(s1, t0 + r2);
          P5 = new PointF(s1 - r, t0 + d);
          P6 = new PointF(s0 + r, t0 + d);
          P7 = new PointF(s0, t0 + r2);
          P8 = new PointF(s0, t0 + r);
          break;
        case RectangleEdge.Right:
          P1 = new PointF(s1, t0 + r);
          P2 = new PointF(s1, t1 - r);
          P3 = new PointF(s1 - r, t1);
          P4 = new PointF(s1 - r2, t1);
          P5 = new PointF(s1 - d, t1 - r);
          P6 = new PointF(s1 - d, t0 + r);
          P7 = new PointF(s1 - r2, t0);
          P8 = new PointF(s1 - r, t0);
          break;
        case RectangleEdge.Bottom:
          P1 = new PointF(s1 - r, t1);
          P2 = new PointF(s0 + r, t1);
          P3 = new PointF(s0, t1 - r);
          P4 = new PointF(s0, t1 - r2);
          P5 = new PointF(s0 + r, t1 - d);
          P6 = new PointF(s1 - r, t1 - d);
          P7 = new PointF(s1, t1 - r2);
          P8 = new PointF(s1, t1 - r);
          break;
        default:
          // Any edge value outside the four named ones throws here, whereas Edge returns an empty
          // line for the same input.
          throw new ArgumentOutOfRangeException(nameof(edge), edge, null);
      }

      var gp = new GraphicsPath();
      gp.AddLine(P1, P2);
      // The arc size is taken from the preceding pair of points, so each corner's extent depends
      // on the segment drawn just before it.
      gp.AddArc(P2, P3, P1.SizeTo(P2));
      gp.AddLine(P3, P4);
      gp.AddArc(P4, P5, P4.SizeTo(P3));
      gp.AddLine(P5, P6);
      gp.AddArc(P6, P7, P5.SizeTo(P6));
      gp.AddLine(P7, P8);
      gp.AddArc(P8, P1, P7.SizeTo(P8));
      gp.CloseFigure();
      return gp;
    }
  }
}
