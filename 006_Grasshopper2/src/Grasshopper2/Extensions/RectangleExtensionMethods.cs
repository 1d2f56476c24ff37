/*
 * Extension methods for Eto integer and float rectangles, plus a few for Rhino bounding boxes and
 * Rectangle3d. They cover hit testing, clamping points, resizing, aspect fitting, splitting,
 * rounding and building rounded outlines. Most operations come in an int and a float form with the
 * same logic, and several int forms just convert to RectangleF and call the float form.
 * Coordinates follow screen layout, with Top above Bottom and y growing downward, which the edge,
 * corner and Rectangle3d conversions rely on. No state is shared, and every method returns a new
 * value.
 */
using Grasshopper2.Eto.Drawing;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using static global::Eto.Drawing.GraphicsPathExtensions;
using PointEto = global::Eto.Drawing.Point;
using PointFEto = global::Eto.Drawing.PointF;
using PointF = global::Eto.Drawing.PointF;
using Size = global::Eto.Drawing.Size;
using SizeF = global::Eto.Drawing.SizeF;
using Grasshopper2.Eto;
using Interval = Rhino.Geometry.Interval;
using Rectangle3d = Rhino.Geometry.Rectangle3d;
using Point3d = Rhino.Geometry.Point3d;
using RectangleEto = global::Eto.Drawing.Rectangle;
using RectangleF = global::Eto.Drawing.RectangleF;
using Math = System.Math;

namespace Grasshopper2.Extensions
{
  public static class RectangleExtensionMethods
  {
    /// <summary>
    /// Bounds are inclusive on all four sides, so a point lying exactly on Right or Bottom counts
    /// as inside. The emptiness check comes last, so an empty rectangle reports false even when the
    /// point matches its coordinates.
    /// </summary>
    public static bool Contains(this RectangleEto rectangle, PointF point)
    {
      if (point.X < rectangle.Left || point.X > rectangle.Right)
        return false;
      if (point.Y < rectangle.Top || point.Y > rectangle.Bottom)
        return false;
      return !rectangle.IsEmpty;
    }

    /// <summary>
    /// Widens the rectangle just enough to take in the point by pushing whichever sides the point
    /// lies beyond. A point already inside gives back the same sides.
    /// </summary>
    public static RectangleEto Grow(this RectangleEto rectangle, PointEto point)
    {
      var left = Math.Min(point.X, rectangle.Left);
      var right = Math.Max(point.X, rectangle.Right);
      var top = Math.Min(point.Y, rectangle.Top);
      var bottom = Math.Max(point.Y, rectangle.Bottom);
      return RectangleEto.FromSides(left, top, right, bottom);
    }

    public static RectangleF Grow(this RectangleF rectangle, PointFEto point)
    {
      var left = Math.Min(point.X, rectangle.Left);
      var right = Math.Max(point.X, rectangle.Right);
      var top = Math.Min(point.Y, rectangle.Top);
      var bottom = Math.Max(point.Y, rectangle.Bottom);
      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Converts to RectangleF and runs the float test.
    /// </summary>
    public static bool ContainsInEllipse(this RectangleEto rectangle, PointF point)
    {
      return ContainsInEllipse((RectangleF) rectangle, point);
    }

    /// <summary>
    /// A cheap bounding box check comes first. The ellipse test then maps the point into
    /// unit-circle coordinates around the centre. Example: a 10x4 rectangle at the origin has its
    /// centre at (5,2). The point (9,2) gives dx = 4/5 = 0.8 and dy = 0, so 0.64 &lt;= 1 and the
    /// result is true. With a zero width or height the quotient is 0/0, which is NaN, so the
    /// comparison fails and the result is false.
    /// </summary>
    public static bool ContainsInEllipse(this RectangleF rectangle, PointF point)
    {
      if (!Contains(rectangle, point, 0.0f))
        return false;
      var centre = Centre(rectangle);
      var dx = (point.X - centre.X) / (0.5f * rectangle.Width);
      var dy = (point.Y - centre.Y) / (0.5f * rectangle.Height);
      return dx * dx + dy * dy <= 1.0;
    }

    /// <summary>
    /// A positive padding grows every side by that amount before the inclusive test, and a negative
    /// one shrinks them. Unlike the int overload, emptiness is not checked.
    /// </summary>
    public static bool Contains(this RectangleF rectangle, PointF point, float padding)
    {
      return point.X >= rectangle.Left - padding &&
             point.X <= rectangle.Right + padding &&
             point.Y >= rectangle.Top - padding &&
             point.Y <= rectangle.Bottom + padding;
    }

    /// <summary>
    /// Returns a point on the boundary, not inside it. The point is first clamped into the
    /// rectangle and then snapped to the nearest side.
    /// </summary>
    public static PointEto ClosestPointOn(this RectangleEto rectangle, PointEto point)
    {
      if (point.X < rectangle.Left)
        point.X = rectangle.Left;
      else if (point.X > rectangle.Right)
        point.X = rectangle.Right;
      if (point.Y < rectangle.Top)
        point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom)
        point.Y = rectangle.Bottom;
      // Distances from the clamped point to each side pick which coordinate to snap. Ties go to
      // left, then right, then top, then bottom. Example: in a 10x10 rectangle at the origin,
      // (3,4) gives 3, 7, 4, 6, so X becomes 0 and the result is (0,4).
      var dleft = Math.Abs(point.X - rectangle.Left);
      var dright = Math.Abs(point.X - rectangle.Right);
      var dtop = Math.Abs(point.Y - rectangle.Top);
      var dbottom = Math.Abs(point.Y - rectangle.Bottom);
      if (dleft <= dright && dleft <= dtop && dleft <= dbottom)
        point.X = rectangle.Left;
      else if (dright <= dtop && dright <= dbottom)
        point.X = rectangle.Right;
      else if (dtop <= dbottom)
        point.Y = rectangle.Top;
      else
        point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Clamps each axis on its own. A point already inside comes back unchanged, and a point
    /// outside moves to the nearest spot on or in the rectangle.
    /// </summary>
    public static PointEto ClosestPointIn(this RectangleEto rectangle, PointEto point)
    {
      if (point.X < rectangle.Left)
        point.X = rectangle.Left;
      else if (point.X > rectangle.Right)
        point.X = rectangle.Right;
      if (point.Y < rectangle.Top)
        point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom)
        point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Float form of the boundary snap above, with the same clamp, the same nearest-side choice and
    /// the same tie order.
    /// </summary>
    public static PointFEto ClosestPointOn(this RectangleF rectangle, PointFEto point)
    {
      if (point.X < rectangle.Left)
        point.X = rectangle.Left;
      else if (point.X > rectangle.Right)
        point.X = rectangle.Right;
      if (point.Y < rectangle.Top)
        point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom)
        point.Y = rectangle.Bottom;
      var dleft = Math.Abs(point.X - rectangle.Left);
      var dright = Math.Abs(point.X - rectangle.Right);
      var dtop = Math.Abs(point.Y - rectangle.Top);
      var dbottom = Math.Abs(point.Y - rectangle.Bottom);
      if (dleft <= dright && dleft <= dtop && dleft <= dbottom)
        point.X = rectangle.Left;
      else if (dright <= dtop && dright <= dbottom)
        point.X = rectangle.Right;
      else if (dtop <= dbottom)
        point.Y = rectangle.Top;
      else
        point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Float form of the per-axis clamp. The returned point always lies within the inclusive
    /// bounds.
    /// </summary>
    public static PointFEto ClosestPointIn(this RectangleF rectangle, PointFEto point)
    {
      if (point.X < rectangle.Left)
        point.X = rectangle.Left;
      else if (point.X > rectangle.Right)
        point.X = rectangle.Right;
      if (point.Y < rectangle.Top)
        point.Y = rectangle.Top;
      else if (point.Y > rectangle.Bottom)
        point.Y = rectangle.Bottom;
      return point;
    }

    /// <summary>
    /// Flips a negative width or height to positive and shifts the origin back, so the same span is
    /// covered. Example: X = 10 with Width = -5 becomes X = 5, Width = 5.
    /// </summary>
    public static RectangleEto MakeIncreasing(this RectangleEto rectangle)
    {
      if (rectangle.Width < 0)
      {
        // The width is made positive before X is shifted, so the subtraction moves X left by the
        // full span.
        rectangle.Width = Math.Abs(rectangle.Width);
        rectangle.X -= rectangle.Width;
      }

      if (rectangle.Height < 0)
      {
        rectangle.Height = Math.Abs(rectangle.Height);
        rectangle.Y -= rectangle.Height;
      }

      return rectangle;
    }

    /// <summary>
    /// Same normalisation for RectangleF. A zero or positive size is left as is.
    /// </summary>
    public static RectangleF MakeIncreasing(this RectangleF rectangle)
    {
      if (rectangle.Width < 0.0)
      {
        rectangle.Width = Math.Abs(rectangle.Width);
        rectangle.X -= rectangle.Width;
      }

      if (rectangle.Height < 0.0)
      {
        rectangle.Height = Math.Abs(rectangle.Height);
        rectangle.Y -= rectangle.Height;
      }

      return rectangle;
    }

    /// <summary>
    /// Picks the corner on the opposite side of the centre on each axis. A point exactly at the
    /// centre coordinate gets Left or Top, since the test uses strict less-than. Example: a point
    /// left of and above the centre gets the bottom-right corner.
    /// </summary>
    public static PointEto FurthestPoint(this RectangleEto rectangle, PointEto point)
    {
      var cx = rectangle.X + rectangle.Width * 0.5;
      var cy = rectangle.Y + rectangle.Height * 0.5;
      var x = point.X < cx ? rectangle.Right : rectangle.Left;
      var y = point.Y < cy ? rectangle.Bottom : rectangle.Top;
      return new PointEto(x, y);
    }

    public static PointFEto FurthestPoint(this RectangleF rectangle, PointFEto point)
    {
      var cx = rectangle.X + rectangle.Width * 0.5f;
      var cy = rectangle.Y + rectangle.Height * 0.5f;
      var x = point.X < cx ? rectangle.Right : rectangle.Left;
      var y = point.Y < cy ? rectangle.Bottom : rectangle.Top;
      return new PointFEto(x, y);
    }

    /// <summary>
    /// Converts both values to float types and defers to the float overload.
    /// </summary>
    public static double DistanceTo(this RectangleEto rectangle, PointEto point)
    {
      RectangleF rectangleF = rectangle;
      PointFEto point1 = point;
      return rectangleF.DistanceTo(point1);
    }

    public static double DistanceTo(this RectangleEto rectangle, PointFEto point)
    {
      return DistanceTo((RectangleF) rectangle, point);
    }

    /// <summary>
    /// Clamping gives the nearest point in the rectangle, so the distance is zero for any point
    /// inside or on the boundary.
    /// </summary>
    public static double DistanceTo(this RectangleF rectangle, PointFEto point)
    {
      return rectangle.ClosestPointIn(point).DistanceTo(point);
    }

    /// <summary>
    /// Measures the gap along each axis. An axis on which the rectangles overlap or touch adds
    /// zero, and the two gaps combine with Pythagoras. Example: a horizontal gap of 3 and a
    /// vertical gap of 4 give 5. Overlapping rectangles give 0.
    /// </summary>
    public static double DistanceTo(this RectangleF rectangle, RectangleF other)
    {
      double x = 0.0, y = 0.0;
      if (rectangle.Right < other.Left)
        x = other.Left - rectangle.Right;
      else if (rectangle.Left > other.Right)
        x = rectangle.Left - other.Right;
      if (rectangle.Bottom < other.Top)
        y = other.Top - rectangle.Bottom;
      else if (rectangle.Top > other.Bottom)
        y = rectangle.Top - other.Bottom;
      return Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Scales about the centre. A factor of exactly 1 returns the input untouched rather than
    /// rebuilding it. Example: 10x4 with factor 2 becomes 20x8 on the same centre.
    /// </summary>
    public static RectangleF Scale(this RectangleF rectangle, float factor)
    {
      if (factor.Equals(1))
        return rectangle;
      return RectangleF.FromCenter(rectangle.Center, factor * rectangle.Size);
    }

    /// <summary>
    /// Keeps the absolute size and moves the rectangle so that the chosen edge lands on the
    /// coordinate. The other axis keeps its current Left or Top.
    /// </summary>
    public static RectangleF Align(this RectangleF rectangle, RectangleEdge edge, float coordinate)
    {
      var width = Math.Abs(rectangle.Width);
      var height = Math.Abs(rectangle.Height);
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
          // For the right edge the origin is the coordinate minus the width. Example: coordinate
          // 100 and width 30 give x = 70.
          x = coordinate - width;
          break;
        case RectangleEdge.Bottom:
          y = coordinate - height;
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unrecognised rectangle edge: {edge}");
      }
      return new RectangleF(x, y, width, height);
    }

    /// <summary>
    /// Translates the rectangle and keeps its size, sign included.
    /// </summary>
    public static RectangleEto Move(this RectangleEto rectangle, int dx, int dy)
    {
      return new RectangleEto(rectangle.X + dx, rectangle.Y + dy, rectangle.Width, rectangle.Height);
    }

    public static RectangleF Move(this RectangleF rectangle, float dx, float dy)
    {
      return new RectangleF(rectangle.X + dx, rectangle.Y + dy, rectangle.Width, rectangle.Height);
    }

    /// <summary>
    /// Up, Down, Left and Right each move the rectangle by its own height or width, so the result
    /// sits flush against the original. Up uses a negative y because y grows downward.
    /// </summary>
    public static RectangleF Up(this RectangleF rectangle)
    {
      return rectangle.Move(0, -rectangle.Height);
    }

    public static RectangleF Down(this RectangleF rectangle)
    {
      return rectangle.Move(0, +rectangle.Height);
    }

    public static RectangleF Left(this RectangleF rectangle)
    {
      return rectangle.Move(-rectangle.Width, 0);
    }

    public static RectangleF Right(this RectangleF rectangle)
    {
      return rectangle.Move(+rectangle.Width, 0);
    }

    /// <summary>
    /// Slides the rectangle inside the boundary without resizing it, and normalises any negative
    /// size. The left and top checks run first, so a rectangle larger than the boundary keeps its
    /// left or top edge on the boundary and overflows on the other side.
    /// </summary>
    public static RectangleEto MoveInto(this RectangleEto rectangle, RectangleEto boundary)
    {
      var x = rectangle.Left;
      var y = rectangle.Top;
      if (x < boundary.Left)
        x = boundary.Left;
      else if (rectangle.Right > boundary.Right)
        x = boundary.Right - Math.Abs(rectangle.Width);
      if (y < boundary.Top)
        y = boundary.Top;
      else if (rectangle.Bottom > boundary.Bottom)
        y = boundary.Bottom - Math.Abs(rectangle.Height);
      return new RectangleEto(x, y, Math.Abs(rectangle.Width), Math.Abs(rectangle.Height));
    }

    /// <summary>
    /// AdjustSides moves each side outward by its amount, so a positive value grows the rectangle
    /// and a negative one shrinks it. The one- and two-argument forms fan out to the four-sided
    /// form.
    /// </summary>
    public static RectangleEto AdjustSides(this RectangleEto rectangle, int amount)
    {
      return rectangle.AdjustSides(amount, amount, amount, amount);
    }

    public static RectangleEto AdjustSides(this RectangleEto rectangle, int horizontal, int vertical)
    {
      return rectangle.AdjustSides(horizontal, vertical, horizontal, vertical);
    }

    /// <summary>
    /// Left and top are subtracted and right and bottom are added, so equal amounts change the
    /// width and height by twice the amount.
    /// </summary>
    public static RectangleEto AdjustSides(this RectangleEto rectangle, int left, int top, int right, int bottom)
    {
      var l = rectangle.Left - left;
      var t = rectangle.Top - top;
      var r = rectangle.Right + right;
      var b = rectangle.Bottom + bottom;
      return RectangleEto.FromSides(l, t, r, b);
    }

    public static RectangleF AdjustSides(this RectangleF rectangle, float amount)
    {
      return rectangle.AdjustSides(amount, amount, amount, amount);
    }

    public static RectangleF AdjustSides(this RectangleF rectangle, float horizontal, float vertical)
    {
      return rectangle.AdjustSides(horizontal, vertical, horizontal, vertical);
    }

    /// <summary>
    /// Float form of the four-sided adjust, with the same outward sign rule.
    /// </summary>
    public static RectangleF AdjustSides(this RectangleF rectangle, float left, float top, float right, float bottom)
    {
      var l = rectangle.Left - left;
      var t = rectangle.Top - top;
      var r = rectangle.Right + right;
      var b = rectangle.Bottom + bottom;
      return RectangleF.FromSides(l, t, r, b);
    }

    /// <summary>
    /// Returns one side as a directed line. With y growing downward, the clockwise case runs top
    /// left to top right, down the right side, back along the bottom and up the left. The other
    /// case runs each side the other way. An unrecognised edge yields a default LineF instead of
    /// throwing.
    /// </summary>
    public static LineF Edge(this RectangleF rectangle, RectangleEdge edge, bool clockwise)
    {
      switch (edge)
      {
        case RectangleEdge.Left:
          if (clockwise)
            return new LineF(rectangle.BottomLeft, rectangle.TopLeft);
          return new LineF(rectangle.TopLeft, rectangle.BottomLeft);
        case RectangleEdge.Right:
          if (clockwise)
            return new LineF(rectangle.TopRight, rectangle.BottomRight);
          return new LineF(rectangle.BottomRight, rectangle.TopRight);
        case RectangleEdge.Top:
          if (clockwise)
            return new LineF(rectangle.TopLeft, rectangle.TopRight);
          return new LineF(rectangle.TopRight, rectangle.TopLeft);
        case RectangleEdge.Bottom:
          if (clockwise)
            return new LineF(rectangle.BottomRight, rectangle.BottomLeft);
          return new LineF(rectangle.BottomLeft, rectangle.BottomRight);
        default:
          return default;
      }
    }

    /// <summary>
    /// Blends each side linearly. Motion weights this rectangle and 1 - motion weights the target,
    /// so motion 1 gives this rectangle and 0 gives the target. Example: motion 0.25 and lefts 0
    /// and 100 give a left of 75.
    /// </summary>
    public static RectangleF Interpolate(this RectangleF rectangle, RectangleF target, float motion)
    {
      var t = 0.0f + motion;
      var u = 1 - motion;
      var left = t * rectangle.Left + u * target.Left;
      var top = t * rectangle.Top + u * target.Top;
      var right = t * rectangle.Right + u * target.Right;
      var bottom = t * rectangle.Bottom + u * target.Bottom;
      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Grows the shorter dimension until it matches the longer one, keeping the longer side's edges
    /// fixed.
    /// </summary>
    public static RectangleEto ToOuterSquare(this RectangleEto rectangle)
    {
      var width = rectangle.Width;
      var height = rectangle.Height;
      if (width == height)
        return rectangle;
      int dx, dy;
      if (width < height)
      {
        // The difference is split between the two sides, and for an odd difference the extra unit
        // goes right. Example: 10x15 gives amount 5, so the left side moves out by 2 and the right
        // side by 3.
        var amount = height - width;
        dx = amount / 2;
        dy = amount - dx;
        return RectangleEto.FromSides(rectangle.Left - dx, rectangle.Top, rectangle.Right + dy, rectangle.Bottom);
      }

      // Same split on the vertical axis when the rectangle is wider than tall. The odd unit goes
      // to the bottom.
      var amount2 = width - height;
      dx = amount2 / 2;
      dy = amount2 - dx;
      return RectangleEto.FromSides(rectangle.Left, rectangle.Top - dx, rectangle.Right, rectangle.Bottom + dy);
    }

    /// <summary>
    /// Float form. Both halves equal amount/2, so the growth is symmetric. Equality is tested
    /// against double.Epsilon, which in practice means exact equality.
    /// </summary>
    public static RectangleF ToOuterSquare(this RectangleF rectangle)
    {
      var width = rectangle.Width;
      var height = rectangle.Height;
      if (Math.Abs(width - height) < double.Epsilon)
        return rectangle;
      float dx, dy;
      if (width < height)
      {
        var amount = height - width;
        dx = amount / 2f;
        dy = amount - dx;
        return RectangleF.FromSides(rectangle.Left - dx, rectangle.Top, rectangle.Right + dy, rectangle.Bottom);
      }

      var amount2 = width - height;
      dx = amount2 / 2f;
      dy = amount2 - dx;
      return RectangleF.FromSides(rectangle.Left, rectangle.Top - dx, rectangle.Right, rectangle.Bottom + dy);
    }

    /// <summary>
    /// Shrinks the longer dimension to match the shorter one, trimming both ends. For an odd
    /// difference the extra unit comes off the bottom or right. Example: 10x15 moves the top down
    /// by 2 and the bottom up by 3, leaving a height of 10.
    /// </summary>
    public static RectangleEto ToInnerSquare(this RectangleEto rectangle)
    {
      var width = rectangle.Width;
      var height = rectangle.Height;
      if (width == height)
        return rectangle;
      int dx, dy;
      if (width < height)
      {
        var amount = height - width;
        dx = amount / 2;
        dy = amount - dx;
        return RectangleEto.FromSides(rectangle.Left, rectangle.Top + dx, rectangle.Right, rectangle.Bottom - dy);
      }

      var amount2 = width - height;
      dx = amount2 / 2;
      dy = amount2 - dx;
      return RectangleEto.FromSides(rectangle.Left + dx, rectangle.Top, rectangle.Right - dy, rectangle.Bottom);
    }

    /// <summary>
    /// Float form of the inner square. The trim is split evenly because float division keeps the
    /// half unit.
    /// </summary>
    public static RectangleF ToInnerSquare(this RectangleF rectangle)
    {
      var width = rectangle.Width;
      var height = rectangle.Height;
      if (width == height)
        return rectangle;
      float dx, dy;
      if (width < height)
      {
        var amount = height - width;
        dx = amount / 2;
        dy = amount - dx;
        return RectangleF.FromSides(rectangle.Left, rectangle.Top + dx, rectangle.Right, rectangle.Bottom - dy);
      }

      var amount2 = width - height;
      dx = amount2 / 2;
      dy = amount2 - dx;
      return RectangleF.FromSides(rectangle.Left + dx, rectangle.Top, rectangle.Right - dy, rectangle.Bottom);
    }

    /// <summary>
    /// Finds the largest rectangle with the given aspect that fits inside, centred on the shorter
    /// axis. Zero in either ratio component throws, while negative components are not rejected.
    /// </summary>
    public static RectangleEto ToInnerRectangle(this RectangleEto rectangle, Size ratio)
    {
      if (ratio.Width == 0 || ratio.Height == 0)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      // rx and ry are the scale factors that would fill each axis. The smaller factor governs,
      // because using the larger one would overflow the other axis. Example: a 200x100 rectangle
      // with ratio 4x3 gives rx = 50 and ry = 33.3, so the width becomes 133.3 (truncated) and is
      // centred horizontally.
      var rx = (float) rectangle.Width / ratio.Width;
      var ry = (float) rectangle.Height / ratio.Height;
      int left = rectangle.Left, right = rectangle.Right;
      int top = rectangle.Top, bottom = rectangle.Bottom;
      if (rx <= ry)
      {
        var height = ratio.Height * rx;
        // The middle is offset by half the fitted height. Both ends are then clamped so integer
        // truncation never pushes them past the original sides.
        top = rectangle.MiddleY - (int) (height * 0.5);
        bottom = top + (int) height;
        top = Math.Max(top, rectangle.Top);
        bottom = Math.Min(bottom, rectangle.Bottom);
      }
      else
      {
        var width = ratio.Width * ry;
        left = rectangle.MiddleX - (int) (width * 0.5);
        right = left + (int) width;
        left = Math.Max(left, rectangle.Left);
        right = Math.Min(right, rectangle.Right);
      }

      return RectangleEto.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Float form of the inner fit. A zero ratio component returns a zero-size rectangle placed at
    /// the centre instead of throwing, unlike the int overload.
    /// </summary>
    public static RectangleF ToInnerRectangle(this RectangleF rectangle, SizeF ratio)
    {
      if (ratio.Width == 0.0f || ratio.Height == 0.0f)
        return new RectangleF(rectangle.Center, new SizeF(0, 0));

      var rx = rectangle.Width / ratio.Width;
      var ry = rectangle.Height / ratio.Height;
      float left = rectangle.Left, right = rectangle.Right;
      float top = rectangle.Top, bottom = rectangle.Bottom;
      if (rx <= ry)
      {
        var height = ratio.Height * rx;
        top = rectangle.MiddleY - height * 0.5f;
        bottom = top + height;
        top = Math.Max(top, rectangle.Top);
        bottom = Math.Min(bottom, rectangle.Bottom);
      }
      else
      {
        var width = ratio.Width * ry;
        left = rectangle.MiddleX - width * 0.5f;
        right = left + width;
        left = Math.Max(left, rectangle.Left);
        right = Math.Min(right, rectangle.Right);
      }

      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Finds the smallest rectangle with the given aspect that encloses this one, centred on the
    /// same point. The larger scale factor makes both axes cover the input. Example: 200x100 with
    /// ratio 1x1 gives 200x200. The size is rounded to whole units.
    /// </summary>
    public static RectangleEto ToOuterRectangle(this RectangleEto rectangle, Size ratio)
    {
      if (ratio.Width == 0 || ratio.Height == 0)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      var rx = (float) rectangle.Width / ratio.Width;
      var ry = (float) rectangle.Height / ratio.Height;
      var lr = Math.Max(rx, ry);
      var w = (int) Math.Round(ratio.Width * lr);
      var h = (int) Math.Round(ratio.Height * lr);
      return RectangleEto.FromCenter(rectangle.Center, new Size(w, h));
    }

    /// <summary>
    /// Float form of the outer fit. The ratio itself is scaled by the larger factor to become the
    /// new size.
    /// </summary>
    public static RectangleF ToOuterRectangle(this RectangleF rectangle, SizeF ratio)
    {
      if (ratio.Width == 0.0f || ratio.Height == 0.0f)
        throw new ArgumentException("Ratio may not contain zero for either the width or the height.");

      var rx = rectangle.Width / ratio.Width;
      var ry = rectangle.Height / ratio.Height;
      var lr = Math.Max(rx, ry);
      ratio *= lr;
      return RectangleF.FromCenter(rectangle.Center, ratio);
    }

    /// <summary>
    /// Area and Perimeter use absolute sizes, so a rectangle with a negative width or height still
    /// gives a non-negative result.
    /// </summary>
    public static float Area(this RectangleF rectangle)
    {
      return Math.Abs(rectangle.Width) * Math.Abs(rectangle.Height);
    }

    public static float Perimeter(this RectangleF rectangle)
    {
      return 2.0f * Math.Abs(rectangle.Width) + 2.0f * Math.Abs(rectangle.Height);
    }

    /// <summary>
    /// The cut coordinate is clipped to the rectangle's horizontal span. The two halves share the
    /// cut as a common side, and a cut at either edge yields one zero-width half.
    /// </summary>
    public static void SplitHorizontal(this RectangleEto rectangle, int x, out RectangleEto left, out RectangleEto right)
    {
      x = x.Clip(rectangle.Left, rectangle.Right);
      left = RectangleEto.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      right = RectangleEto.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
    }

    public static void SplitHorizontal(this RectangleF rectangle, float x, out RectangleF left, out RectangleF right)
    {
      x = x.Clip(rectangle.Left, rectangle.Right);
      left = RectangleF.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      right = RectangleF.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Splits at y after clipping it to the vertical span. The upper part runs from Top to y and
    /// the lower part from y to Bottom.
    /// </summary>
    public static void SplitVertical(this RectangleEto rectangle, int y, out RectangleEto above, out RectangleEto below)
    {
      y = y.Clip(rectangle.Top, rectangle.Bottom);
      above = RectangleEto.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y);
      below = RectangleEto.FromSides(rectangle.Left, y, rectangle.Right, rectangle.Bottom);
    }

    public static void SplitVertical(this RectangleF rectangle, float y, out RectangleF above, out RectangleF below)
    {
      y = y.Clip(rectangle.Top, rectangle.Bottom);
      above = RectangleF.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y);
      below = RectangleF.FromSides(rectangle.Left, y, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Each cut is clipped on its own, and their order is not checked. The three parts are built
    /// assuming y0 lies above y1.
    /// </summary>
    public static void SplitVertical(this RectangleF rectangle, float y0, float y1, out RectangleF above, out RectangleF middle, out RectangleF below)
    {
      y0 = y0.Clip(rectangle.Top, rectangle.Bottom);
      y1 = y1.Clip(rectangle.Top, rectangle.Bottom);
      above = RectangleF.FromSides(rectangle.Left, rectangle.Top, rectangle.Right, y0);
      middle = RectangleF.FromSides(rectangle.Left, y0, rectangle.Right, y1);
      below = RectangleF.FromSides(rectangle.Left, y1, rectangle.Right, rectangle.Bottom);
    }

    /// <summary>
    /// Corners are listed bottom left, bottom right, top right, top left, which is counterclockwise
    /// on screen where y grows downward.
    /// </summary>
    public static PointEto[] Corners(this RectangleEto rectangle)
    {
      return new PointEto[]
      {
        new PointEto(rectangle.Left, rectangle.Bottom),
        new PointEto(rectangle.Right, rectangle.Bottom),
        new PointEto(rectangle.Right, rectangle.Top),
        new PointEto(rectangle.Left, rectangle.Top)
      };
    }

    public static PointFEto[] Corners(this RectangleF rectangle)
    {
      return new PointFEto[]
      {
        new PointFEto(rectangle.Left, rectangle.Bottom),
        new PointFEto(rectangle.Right, rectangle.Bottom),
        new PointFEto(rectangle.Right, rectangle.Top),
        new PointFEto(rectangle.Left, rectangle.Top)
      };
    }

    /// <summary>
    /// Integer division truncates the half size. Example: X = 0 and Width = 5 give a centre x of 2.
    /// </summary>
    public static PointEto Centre(this RectangleEto rectangle)
    {
      var x = rectangle.X + rectangle.Width / 2;
      var y = rectangle.Y + rectangle.Height / 2;
      return new PointEto(x, y);
    }

    public static PointFEto Centre(this RectangleF rectangle)
    {
      var x = rectangle.X + rectangle.Width / 2;
      var y = rectangle.Y + rectangle.Height / 2;
      return new PointFEto(x, y);
    }

    /// <summary>
    /// Radius is the distance from the centre to the top-left corner, which is half the diagonal.
    /// </summary>
    public static float Radius(this RectangleEto rectangle)
    {
      var centre = rectangle.Centre();
      var corner = rectangle.TopLeft;
      return centre.Distance(corner);
    }

    public static float Radius(this RectangleF rectangle)
    {
      var centre = rectangle.Centre();
      var corner = rectangle.TopLeft;
      return centre.Distance(corner);
    }

    /// <summary>
    /// tx and ty are fractions of the width and height measured from X and Y. So (0,0) is the
    /// origin, (1,1) is X + Width and Y + Height, and values outside 0 to 1 extrapolate.
    /// </summary>
    public static PointFEto PointAt(this RectangleEto rectangle, float tx, float ty)
    {
      var x = rectangle.X + tx * rectangle.Width;
      var y = rectangle.Y + ty * rectangle.Height;
      return new PointFEto(x, y);
    }

    public static PointFEto PointAt(this RectangleF rectangle, float tx, float ty)
    {
      var x = rectangle.X + tx * rectangle.Width;
      var y = rectangle.Y + ty * rectangle.Height;
      return new PointFEto(x, y);
    }

    /// <summary>
    /// Maps two fractional x bounds and two fractional y bounds into a sub-rectangle. The
    /// parameters come in the order x0, x1, y0, y1, not left, top, right, bottom.
    /// </summary>
    public static RectangleF RectangleAt(this RectangleF rectangle, float x0, float x1, float y0, float y1)
    {
      x0 = rectangle.X + x0 * rectangle.Width;
      x1 = rectangle.X + x1 * rectangle.Width;
      y0 = rectangle.Y + y0 * rectangle.Height;
      y1 = rectangle.Y + y1 * rectangle.Height;
      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>
    /// Non-positive row or column counts throw before the array is allocated.
    /// </summary>
    public static RectangleF[] Subdivide(this RectangleF rectangle, int columns, int rows)
    {
      if (rows <= 0)
        throw new ArgumentException("Rows count must be strictly positive.");
      if (columns <= 0)
        throw new ArgumentException("Column count must be strictly positive.");
      var rectangles = new RectangleF[columns * rows];
      var idx = 0;
      // Cells are stored column by column, so the index is column * rows + row. Example: with 2
      // columns and 3 rows, index 4 is column 1, row 1. Each edge is computed from fractions, so
      // neighbouring cells share exact coordinates.
      for (var column = 0; column < columns; column++)
        for (var row = 0; row < rows; row++)
        {
          var x0 = rectangle.X + (column + 0.0f) / columns * rectangle.Width;
          var x1 = rectangle.X + (column + 1.0f) / columns * rectangle.Width;
          var y0 = rectangle.Y + (row + 0.0f) / rows * rectangle.Height;
          var y1 = rectangle.Y + (row + 1.0f) / rows * rectangle.Height;
          rectangles[idx++] = RectangleF.FromSides(x0, y0, x1, y1);
        }

      return rectangles;
    }

    public static RectangleF Round(this RectangleF rectangle)
    {
      return rectangle.Round(0);
    }

    /// <summary>
    /// Sides are rounded independently, so the width and height may change. Math.Round uses
    /// banker's rounding by default, so 2.5 becomes 2.
    /// </summary>
    public static RectangleF Round(this RectangleF rectangle, int decimals)
    {
      var left = (float) Math.Round(rectangle.Left, decimals);
      var top = (float) Math.Round(rectangle.Top, decimals);
      var right = (float) Math.Round(rectangle.Right, decimals);
      var bottom = (float) Math.Round(rectangle.Bottom, decimals);
      return RectangleF.FromSides(left, top, right, bottom);
    }

    public static SizeF Round(this SizeF size)
    {
      return size.Round(0);
    }

    public static SizeF Round(this SizeF size, int decimals)
    {
      var w = (float) Math.Round(size.Width, decimals);
      var h = (float) Math.Round(size.Height, decimals);
      return new SizeF(w, h);
    }

    /// <summary>
    /// Ceiling floors the left and top and ceils the right and bottom, which expands outward to
    /// whole coordinates. Example: left 1.2 and right 4.7 become 1 and 5.
    /// </summary>
    public static RectangleF Ceiling(this RectangleF rectangle)
    {
      var left = (float) Math.Floor(rectangle.Left);
      var right = (float) Math.Ceiling(rectangle.Right);
      var top = (float) Math.Floor(rectangle.Top);
      var bottom = (float) Math.Ceiling(rectangle.Bottom);
      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Floor does the reverse and contracts inward to whole coordinates. Example: left 1.2 and
    /// right 4.7 become 2 and 4. A span narrower than one unit can end up inverted.
    /// </summary>
    public static RectangleF Floor(this RectangleF rectangle)
    {
      var left = (float) Math.Ceiling(rectangle.Left);
      var right = (float) Math.Floor(rectangle.Right);
      var top = (float) Math.Ceiling(rectangle.Top);
      var bottom = (float) Math.Floor(rectangle.Bottom);
      return RectangleF.FromSides(left, top, right, bottom);
    }

    public static SizeF Ceiling(this SizeF size)
    {
      return new SizeF((float) Math.Ceiling(size.Width),
        (float) Math.Ceiling(size.Height));
    }

    public static SizeF Floor(this SizeF size)
    {
      return new SizeF((float) Math.Floor(size.Width),
        (float) Math.Floor(size.Height));
    }

    /// <summary>
    /// The bounds start at the opposite extremes so that the first point sets them. If the sequence
    /// is empty they stay crossed, with minx greater than maxx, which is how the empty case is
    /// detected after the loop.
    /// </summary>
    public static RectangleEto BoundingBox(this IEnumerable<PointEto> points)
    {
      if (points == null)
        throw new ArgumentNullException(nameof(points));
      var minx = int.MaxValue;
      var maxx = int.MinValue;
      var miny = int.MaxValue;
      var maxy = int.MinValue;
      foreach (var point in points)
      {
        var x = point.X;
        var y = point.Y;
        minx = Math.Min(minx, x);
        maxx = Math.Max(maxx, x);
        miny = Math.Min(miny, y);
        maxy = Math.Max(maxy, y);
      }

      if (minx > maxx)
        throw new ArgumentException("Point collection must contain at least one point.");

      return RectangleEto.FromSides(minx, miny, maxx, maxy);
    }

    /// <summary>
    /// Float form. float.MinValue is the most negative float, so any finite coordinate replaces the
    /// seeds.
    /// </summary>
    public static RectangleF BoundingBox(this IEnumerable<PointFEto> points)
    {
      if (points == null)
        throw new ArgumentNullException(nameof(points));
      var minx = float.MaxValue;
      var maxx = float.MinValue;
      var miny = float.MaxValue;
      var maxy = float.MinValue;
      foreach (var point in points)
      {
        var x = point.X;
        var y = point.Y;
        minx = Math.Min(minx, x);
        maxx = Math.Max(maxx, x);
        miny = Math.Min(miny, y);
        maxy = Math.Max(maxy, y);
      }

      if (minx > maxx)
        throw new ArgumentException("Point collection must contain at least one point.");

      return RectangleF.FromSides(minx, miny, maxx, maxy);
    }

    /// <summary>
    /// Unions rectangles by their Left, Top, Right and Bottom, using the same crossed-seed test to
    /// reject an empty sequence.
    /// </summary>
    public static RectangleEto BoundingBox(this IEnumerable<RectangleEto> rectangles)
    {
      if (rectangles == null)
        throw new ArgumentNullException(nameof(rectangles));
      var minx = int.MaxValue;
      var maxx = int.MinValue;
      var miny = int.MaxValue;
      var maxy = int.MinValue;
      foreach (var rectangle in rectangles)
      {
        minx = Math.Min(minx, rectangle.Left);
        maxx = Math.Max(maxx, rectangle.Right);
        miny = Math.Min(miny, rectangle.Top);
        maxy = Math.Max(maxy, rectangle.Bottom);
      }

      if (minx > maxx)
        throw new ArgumentException("Rectangle collection must contain at least one rectangle.");

      return RectangleEto.FromSides(minx, miny, maxx, maxy);
    }

    /// <summary>
    /// Float union of rectangles with the same seeding and emptiness test.
    /// </summary>
    public static RectangleF BoundingBox(this IEnumerable<RectangleF> rectangles)
    {
      if (rectangles == null)
        throw new ArgumentNullException(nameof(rectangles));
      var minx = float.MaxValue;
      var maxx = float.MinValue;
      var miny = float.MaxValue;
      var maxy = float.MinValue;
      foreach (var rectangle in rectangles)
      {
        minx = Math.Min(minx, rectangle.Left);
        maxx = Math.Max(maxx, rectangle.Right);
        miny = Math.Min(miny, rectangle.Top);
        maxy = Math.Max(maxy, rectangle.Bottom);
      }

      if (minx > maxx)
        throw new ArgumentException("Rectangle collection must contain at least one rectangle.");

      return RectangleF.FromSides(minx, miny, maxx, maxy);
    }

    /// <summary>
    /// Convert.ToInt32 rounds each side to the nearest integer, with ties to even. It throws
    /// OverflowException for NaN or values outside the int range.
    /// </summary>
    public static RectangleEto ToRectangle(this RectangleF rectangle)
    {
      var x0 = Convert.ToInt32(rectangle.Left);
      var y0 = Convert.ToInt32(rectangle.Top);
      var x1 = Convert.ToInt32(rectangle.Right);
      var y1 = Convert.ToInt32(rectangle.Bottom);
      return RectangleEto.FromSides(x0, y0, x1, y1);
    }

    public static Rectangle3d ToRectangle3d(this RectangleEto rectangle)
    {
      return ((RectangleF) rectangle).ToRectangle3d();
    }

    /// <summary>
    /// Builds the rectangle on a world plane whose Y axis points down, so screen Top and Bottom map
    /// directly onto the y interval without negating the coordinates.
    /// </summary>
    public static Rectangle3d ToRectangle3d(this RectangleF rectangle)
    {
      return new Rectangle3d(new Plane(Point3d.Origin, Vector3d.XAxis, -Vector3d.YAxis), new Interval(rectangle.Left, rectangle.Right),
        new Interval(rectangle.Top, rectangle.Bottom));
    }

    public static global::Eto.Drawing.GraphicsPath ToRoundedRectangle(this RectangleEto rectangle, int radii)
    {
      return rectangle.ToRoundedRectangle(new CornerRadii(radii));
    }

    public static global::Eto.Drawing.GraphicsPath ToRoundedRectangle(this RectangleEto rectangle, CornerRadii radii)
    {
      return ((RectangleF) rectangle).ToRoundedRectangle(radii);
    }

    public static global::Eto.Drawing.GraphicsPath ToRoundedRectangle(this RectangleF rectangle, float radii)
    {
      return rectangle.ToRoundedRectangle(new CornerRadii(radii));
    }

    /// <summary>
    /// All-zero radii give a plain rectangle path. Otherwise each corner gets an arc of its radius,
    /// joined by straight runs.
    /// </summary>
    public static global::Eto.Drawing.GraphicsPath ToRoundedRectangle(this RectangleF rectangle, CornerRadii radii)
    {
      if (radii.AllZero)
      {
        var path0 = new global::Eto.Drawing.GraphicsPath();
        path0.AddRectangle(rectangle);
        return path0;
      }

      var width = rectangle.Width;
      var height = rectangle.Height;
      var left = rectangle.Left;
      var right = rectangle.Right;
      var top = rectangle.Top;
      var bottom = rectangle.Bottom;
      var ul = radii.UpperLeft;
      var ur = radii.UpperRight;
      var lr = radii.LowerRight;
      var ll = radii.LowerLeft;
      // Each pair of corners sharing a side is scaled to fit that side. Width pairs run first and
      // height pairs second, so a radius reduced for one side can shrink again for the other.
      AdjustNumbers(width, ref ul, ref ur);
      AdjustNumbers(width, ref lr, ref ll);
      AdjustNumbers(height, ref ul, ref ll);
      AdjustNumbers(height, ref ur, ref lr);

      var path = new global::Eto.Drawing.GraphicsPath();
      // Arcs are skipped for radii of effectively zero. The start angles of 180, 270, 0 and 90
      // degrees trace the outline clockwise on screen, starting at the upper-left corner.
      if (ul > 1e-12)
        path.AddArc(left, top, 2 * ul, 2 * ul, 180f, 90f);
      // A straight run is added only when the two radii leave part of the side uncovered.
      // Otherwise the arcs meet directly.
      if (ul + ur < width)
        path.AddLine(left + ul, top, right - ur, top);
      if (ur > 1e-12)
        path.AddArc(right - 2 * ur, top, 2 * ur, 2 * ur, 270f, 90f);
      if (ur + lr < height)
        path.AddLine(right, top + ur, right, bottom - lr);
      if (lr > 1e-12)
        path.AddArc(right - 2 * lr, bottom - 2 * lr, 2 * lr, 2 * lr, 0f, 90f);
      if (lr + ll < width)
        path.AddLine(right - lr, bottom, left + ll, bottom);
      if (ll > 1e-12)
        path.AddArc(left, bottom - 2 * ll, 2 * ll, 2 * ll, 90f, 90f);
      if (lr + ll < width)
        path.AddLine(left, bottom - ll, left, top + ul);
      
      // Closing the figure joins the last segment back to the start of the first arc.
      path.CloseFigure();

      return path;
    }

    /// <summary>
    /// Scales a pair of radii so that their magnitudes sum to no more than limit. Pairs that
    /// already fit are left untouched, keeping their signs. If one radius is effectively zero, the
    /// other is simply capped at limit. Example: limit 10 with radii 8 and 4 gives 6.67 and 3.33,
    /// keeping their 2:1 proportion.
    /// </summary>
    private static void AdjustNumbers(float limit, ref float u, ref float v)
    {
      var a = Math.Abs(u);
      var b = Math.Abs(v);
      var ab = a + b;
      if (ab <= limit)
        return;
      if (a < 1e-12)
      {
        u = 0.0f;
        v = Math.Min(b, limit);
      }
      else if (b < 1e-12)
      {
        u = Math.Min(a, limit);
        v = 0.0f;
      }
      else
      {
        u = limit * (a / ab);
        v = limit - u;
      }
    }

    /// <summary>
    /// Outlines a band of the given thickness lying along one edge, with ends rounded by radius. A
    /// non-positive width or height returns null instead of a path.
    /// </summary>
    public static global::Eto.Drawing.GraphicsPath ToRoundedEdge(this RectangleF rectangle, float radius,
      float thickness, RectangleEdge edge)
    {
      var width = rectangle.Width;
      var height = rectangle.Height;
      if (width <= 0 || height <= 0)
        return null;
      
      var left = rectangle.X;
      var right = rectangle.Right;
      var top = rectangle.Y;
      var bottom = rectangle.Bottom;
      var r = radius;
      var t = thickness;
      // d is radius plus thickness, the inset at which the band's ends meet the rectangle's
      // perpendicular sides.
      var d = r + t;

      PointF p0, p1, p2, p3, p4, p5, p6, p7;

      switch (edge)
      {
        // For the left edge, p0 to p1 runs up the outer side and p2 to p3 crosses the top end. p4
        // to p5 runs down the inner side at the thickness, and p6 to p7 crosses the bottom end.
        // The other cases rotate this same layout onto their edge.
        case RectangleEdge.Left:
          p0 = new PointF(left, bottom - r);
          p1 = new PointF(left, top + r);
          p2 = new PointF(left + r, top);
          p3 = new PointF(left + d, top);
          p4 = new PointF(left + t, top + r);
          p5 = new PointF(left + t, bottom - r);
          p6 = new PointF(left + d, bottom);
          p7 = new PointF(left + r, bottom);
          break;
        case RectangleEdge.Top:
          p0 = new PointF(left + r, top);
          p1 = new PointF(right - r, top);
          p2 = new PointF(right, top + r);
          p3 = new PointF(right, top + d);
          p4 = new PointF(right - r, top + t);
          p5 = new PointF(left + r, top + t);
          p6 = new PointF(left, top + d);
          p7 = new PointF(left, top + r);
          break;
        case RectangleEdge.Right:
          p0 = new PointF(right, top + r);
          p1 = new PointF(right, bottom - r);
          p2 = new PointF(right - r, bottom);
          p3 = new PointF(right - d, bottom);
          p4 = new PointF(right - t, bottom - r);
          p5 = new PointF(right - t, top + r);
          p6 = new PointF(right - d, top);
          p7 = new PointF(right - r, top);
          break;
        case RectangleEdge.Bottom:
          p0 = new PointF(right - r, bottom);
          p1 = new PointF(left + r, bottom);
          p2 = new PointF(left, bottom - r);
          p3 = new PointF(left, bottom - d);
          p4 = new PointF(left + r, bottom - t);
          p5 = new PointF(right - r, bottom - t);
          p6 = new PointF(right, bottom - d);
          p7 = new PointF(right, bottom - r);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(edge), edge, null);
      }

      // Straight segments and arcs alternate through the eight points in order, and closing the
      // figure links p0 back after the last arc.
      var path = new global::Eto.Drawing.GraphicsPath();
      path.AddLine(p0, p1);
      path.AddArc(p1, p2, p0.SizeTo(p1));
      path.AddLine(p2, p3);
      path.AddArc(p3, p4, p3.SizeTo(p2));
      path.AddLine(p4, p5);
      path.AddArc(p5, p6, p4.SizeTo(p5));
      path.AddLine(p6, p7);
      path.AddArc(p7, p0, p6.SizeTo(p7));
      path.CloseFigure();

      return path;
    }
    
    /// <summary>
    /// Checks each axis in turn and returns false as soon as one axis separates the boxes. True
    /// comes back only when none does.
    /// </summary>
    public static bool Intersects(this BoundingBox boxA, BoundingBox boxB, double tolerance)
    {
      if (boxA.Max.X < boxB.Min.X - tolerance)
        return false;
      if (boxA.Min.X > boxB.Max.X - tolerance)
        return false;
      if (boxA.Max.Y < boxB.Min.Y - tolerance)
        return false;
      if (boxA.Min.Y > boxB.Max.Y - tolerance)
        return false;
      if (boxA.Max.Z < boxB.Min.Z - tolerance)
        return false;
      if (boxA.Min.Z > boxB.Max.Z - tolerance)
        return false;

      return true;
    }

    public static Rectangle3d Offset(this Rectangle3d rectangle, double offset)
    {
      // Offset the two intervals along the x- and y-axis.
      var xint = rectangle.X;
      // A decreasing interval has T0 above T1, so the offset is added to T0 and subtracted from
      // T1. That way a positive offset still widens it. Example: (10, 0) with offset 2 becomes
      // (12, -2). A negative offset shrinks the interval.
      var yint = rectangle.Y;
      if (xint.IsDecreasing)
        xint = new Interval(xint.T0 + offset, xint.T1 - offset);
      else
        xint = new Interval(xint.T0 - offset, xint.T1 + offset);
      if (yint.IsDecreasing)
        yint = new Interval(yint.T0 + offset, yint.T1 - offset);
      else
        yint = new Interval(yint.T0 - offset, yint.T1 + offset);

      // Rebuild offset rectangle.
      return new Rectangle3d(rectangle.Plane, xint, yint);
    }

    public static Curve ToRounded(this Rectangle3d rectangle, double radius)
    {
      // Early exit for tiny radii.
      var w = Math.Abs(rectangle.Width) / 2.0;
      // w and h are the half width and half height. r is taken through Maths.Min with the
      // requested radius and both halves.
      var h = Math.Abs(rectangle.Height) / 2.0;
      var r = Maths.Min(radius, w, h);
      // For a radius of effectively zero the sharp-cornered rectangle is returned as a polyline
      // curve.
      if (r <= 1e-12)
        return rectangle.ToPolyline().ToPolylineCurve();
      
      // Simplify when possible.
      if (w.NumbersBetween(h) < 32 && w <= radius && r <= radius)
        return new ArcCurve(new Circle(rectangle.Plane, rectangle.Center, r));

      // Polycurve to receive resulting pieces.
      var poly = new PolyCurve();
      // LineTo appends a straight segment from the current end only when the target differs from
      // it. This keeps zero-length lines out when arcs already meet.
      void LineTo(Point3d p) { if (poly.PointAtEnd.DistanceTo(p) > 1e-16) poly.Append(new Line(poly.PointAtEnd, p)); }

      // Planar setup.
      var plane = rectangle.Plane;
      var x0 = rectangle.X.T0;
      var x1 = rectangle.X.T1;
      var y0 = rectangle.Y.T0;
      var y1 = rectangle.Y.T1;  
      // xdir and ydir are the interval directions. They make the inset points move inward whether
      // each interval is increasing or decreasing.
      var xdir = x1 > x0 ? +1.0 : -1.0;
      var ydir = y1 > y0 ? +1.0 : -1.0;

      // Segments to build.
      var he = Math.Abs(w - r) < 1e-9;
      var ve = Math.Abs(h - r) < 1e-9;
      // When only the height is consumed, the left and right ends each become one three-point arc
      // through the middle of that side. They are joined by straight top and bottom runs.
      if (ve && !he)
      {
        var a0 = new Arc(plane.PointAt(x1 - xdir * r, y1), plane.PointAt(x1, 0.5 * (y0 + y1)), plane.PointAt(x1 - xdir * r, y0));
        var a1 = new Arc(plane.PointAt(x0 + xdir * r, y0), plane.PointAt(x0, 0.5 * (y0 + y1)), plane.PointAt(x0 + xdir * r, y1));
        poly.Append(a0);
        LineTo(a1.StartPoint);
        poly.Append(a1);
        LineTo(poly.PointAtStart);
      }
      else if (he && !ve)
      {
        // When only the width is consumed, the top and bottom ends become the half circles, and
        // the straight runs follow the left and right sides.
        var a0 = new Arc(plane.PointAt(x0, y1 - ydir * r), plane.PointAt(0.5 * (x0 + x1), y1), plane.PointAt(x1, y1 - ydir * r));
        var a1 = new Arc(plane.PointAt(x1, y0 + ydir * r), plane.PointAt(0.5 * (x0 + x1), y0), plane.PointAt(x0, y0 + ydir * r));
        poly.Append(a0);
        LineTo(a1.StartPoint);
        poly.Append(a1);
        LineTo(poly.PointAtStart);
      }
      else
      {
        // In the general case a quarter arc is centred at each corner, inset by r on both axes.
        // The corners are visited in the order (x1,y0), (x1,y1), (x0,y1), (x0,y0).
        var pts = new []
        {
          plane.PointAt(x1 - xdir * r, y0 + ydir * r),
          plane.PointAt(x1 - xdir * r, y1 - ydir * r),
          plane.PointAt(x0 + xdir * r, y1 - ydir * r),
          plane.PointAt(x0 + xdir * r, y0 + ydir * r)
        };
        for (var i = 0; i < 4; ++i)
        {
          // Each arc spans a quarter turn starting at (i - 1) * 90 degrees. Example: i = 0 runs
          // from -90 to 0 degrees around the (x1,y0) centre.
          var t = (i - 1) * 0.5 * Math.PI;
          var a0 = t + 0.5 * Math.PI;
          var interval = new Interval(t, a0);
          var plane1 = new Plane(pts[i], plane.XAxis, plane.YAxis);
          // When exactly one interval is decreasing the layout is mirrored, so the arc plane is
          // flipped to keep each quarter arc on the outer corner.
          if (xdir * ydir < 0.0)
            plane1.Flip();
          var arc = new Arc(new Circle(plane1, r), interval);
          // The first arc opens the curve. Each later arc is linked to the previous end by a
          // straight run, and a final run closes back to the start.
          if (poly.SegmentCount > 0)
            LineTo(arc.StartPoint);
          poly.Append(arc);
        }
        LineTo(poly.PointAtStart);
      }
      return poly;
    }
  }
}
