using Eto.Drawing;
using System;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Provides a fixed lifetime Axis-Aligned Bounded Box of finite size in 2D Euclidean space.
  /// </summary>
  public struct Box
  {
    #region (static) Members
    /// <summary>
    /// Gets a BoundingBox constaining every point on a 2D Euclidean plane.
    /// </summary>
    public static Box Infinite => new Box(double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity);

    /// <summary>
    /// Gets an empty bounding box.
    /// </summary>
    public static Box Empty => new Box(0, 0, 0, 0);

    /// <summary>
    /// Convert a bounding box to an Eto Rectangle.
    /// </summary>
    public static implicit operator RectangleF(Box box)
    {
      // A null Box has IsInfinite false, so it falls through to the finite branch and converts as
      // a zero rectangle.
      if (box.IsInfinite)
      {
        return RectangleF.FromSides(float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity);
      }
      return RectangleF.FromSides((float)box.X0, (float)box.Y0, (float)box.X1, (float)box.Y1);
    }

    /// <summary>
    /// Convert an Eto Rectangle to a Bounding Box.
    /// </summary>
    public static implicit operator Box(RectangleF box)
    {
      // Eto's Top and Bottom are passed as y0 and y1. The constructor reorders them, so the
      // orientation of the y axis does not matter here.
      return new Box(box.Left, box.Right, box.Top, box.Bottom);
    }

    public static bool operator ==(Box a, Box b)
    {
      // All empty boxes compare equal whatever their coordinates, so a degenerate box equals
      // Box.Empty and default(Box).
      if (a.IsEmpty)
      {
        if (b.IsEmpty) return (true);
        return (false);
      }
      if (b.IsEmpty)
      {
        return (false);
      }

      if (a.X0.Equals(b.X0))
      {
        if (a.X1.Equals(b.X1))
        {
          if (a.Y0.Equals(b.Y0))
          {
            return a.Y1.Equals(b.Y1);
          }
        }
      }
      return false;
    }
    public static bool operator !=(Box a, Box b)
    {
      if (a.IsEmpty)
      {
        if (b.IsEmpty) return (false);
        return (true);
      }
      if (b.IsEmpty)
      {
        return (true);
      }

      if (a.X0.Equals(b.X0))
      {
        if (a.X1.Equals(b.X1))
        {
          if (a.Y0.Equals(b.Y0))
          {
            return !a.Y1.Equals(b.Y1);
          }
        }
      }
      return true;
    }

    public override string ToString()
    {
      if (IsEmpty) return ("empty");
      return string.Format("{0:0.##} → {1:0.##}, {2:0.##} → {3:0.##})", X0, X1, Y0, Y1);
    }

    public override bool Equals(object obj)
    {
      if (obj is Box) return ((Box)obj) == this;
      return (false);
    }

    /// <summary>
    /// Empty boxes hash to 0 so that the hash agrees with equality. The primes only perturb the XOR
    /// and do not change which boxes collide.
    /// </summary>
    public override int GetHashCode()
    {
      if (IsEmpty) return (0);
      return
        X0.GetHashCode() ^
        Maths.NthPrime(13) ^ X1.GetHashCode() ^
        Maths.NthPrime(38) ^ Y0.GetHashCode() ^
        Maths.NthPrime(62) ^ Y1.GetHashCode() ^
        Maths.NthPrime(97);
    }

    /// <summary>
    /// Computes the smallest BoundingBox that encloses all input BoundingBoxes. Empty bounding boxes
    /// are ignored. If the input set contains no bounding boxes, an empty bounding box is returned.
    /// </summary>
    /// <param name="boxes">The set of boxes to unite.</param>
    /// <returns>The collection union of bounding boxes.</returns>
    public static Box Union(params Box[] boxes)
    {
      // default(Box) has all-zero fields and IsEmpty false, so it is not equal to Box.Empty even
      // though both have zero area.
      if (boxes is null || boxes.Length == 0) return (default);

      double x0 = double.MaxValue, x1 = double.MinValue;
      double y0 = double.MaxValue, y1 = double.MinValue;
      
      for(int i = 0; i < boxes.Length; i++)
      {
        Box box = boxes[i];
        if (box.IsEmpty) continue;
        // The first infinite box wins, even over finite boxes that were already accumulated.
        if (box.IsInfinite) return (box);

        x0 = Math.Min(x0, box.X0);
        x1 = Math.Max(x1, box.X1);
        y0 = Math.Min(y0, box.Y0);
        y1 = Math.Max(y1, box.Y1);
      }

      // This is reached only when every input was empty, because the sentinels were never lowered
      // or raised.
      if (x0 > x1) return (default);
      return new Box(x0, x1, y0, y1);
    }

    /// <summary>
    /// Computes the co-intersection of passed bounding boxes. This evaluates the union of all
    /// input's inverse, returning the inverse boudning box. Empty bounding boxes are ignored.
    /// If the input set contains no bounding boxes, an empty bounding box is returned.
    /// </summary>
    /// <param name="boxes">The set of boxes to intersect.</param>
    /// <returns>The intersection of the bounding boxes.</returns>
    public static Box Intersection(params Box[] boxes)
    {
      if (boxes is null || boxes.Length == 0) return (default);

      double x0 = double.MinValue, x1 = double.MaxValue;
      double y0 = double.MinValue, y1 = double.MaxValue;

      int boxesConsidered = 0;
      for (int i = 0; i < boxes.Length; i++)
      {
        Box box = boxes[i];
        // Infinite boxes are skipped as the identity of intersection. Any overlap of zero width or
        // height returns default at once.
        if (box.IsEmpty || box.IsInfinite) continue;
        x0 = Math.Max(x0, box.X0);
        x1 = Math.Min(x1, box.X1);
        y0 = Math.Max(y0, box.Y0);
        y1 = Math.Min(y1, box.Y1);
        if (x0 >= x1 || y0 >= y1) return (default);
        ++boxesConsidered;
      }

      if (boxesConsidered == 0) return (default);
      return new Box(x0, x1, y0, y1);
    }
    #endregion

    #region Members
    /// <summary>
    /// Gets a value indicating whether this box is empty.
    /// </summary>
    public bool IsEmpty { get; }

    /// <summary>
    /// Gets a value indicating whether this box is infinite.
    /// </summary>
    public bool IsInfinite { get; }

    /// <summary>
    /// Gets the two dimensional surface area of the bounding box.
    /// </summary>
    public double Area
    {
      get
      {
        if (IsEmpty) return (0);
        if (IsInfinite) return (double.PositiveInfinity);
        return ((X1 - X0) * (Y1 - Y0));
      }
    }

    /// <summary>
    /// Compute whether a point is coincident with this bounding box. An empty bounding box does
    /// not contain any point. The infinite bounding box contains any point.
    /// </summary>
    /// <param name="x">The horizontal projection coordinate of the input point.</param>
    /// <param name="y">The vertical projection coordinate of the input point.</param>
    /// <returns>1 if the point is inside, 0 if it is on the edge, -1 if it is outside.</returns>
    public int IsCoincident(double x, double y)
    {
      // Points exactly on an edge return 0. The bounds checks use strict comparisons, so edge
      // points pass them before the equality tests run.
      if (IsEmpty) return (-1);
      if (IsInfinite) return (1);
      if (x < X0 || x > X1) return (-1);
      if (y < Y0 || y > Y1) return (-1);
      if (x.Equals(X0) || x.Equals(X1)) return (0);
      if (y.Equals(Y0) || y.Equals(Y1)) return (0);
      return (1);
    }
    /// <summary>
    /// Gets the lowest horizontal value of the bounding box rectangle.
    /// </summary>
    public double X0 { get; }

    /// <summary>
    /// Gets the highest horizontal value of the bounding box rectange.
    /// </summary>
    public double X1 { get; }

    /// <summary>
    /// Gets the lowest vertical value of the bounding box rectangle.
    /// </summary>
    public double Y0 { get; }

    /// <summary>
    /// Gets the highest vertical value of the bounding box rectangle.
    /// </summary>
    public double Y1 { get; }

    /// <summary>
    /// Expands or shrinks (negative offset) a bounding box by a fixed amount on all sides.
    /// If the input box is <see cref="Empty"/> or <see cref="Infinite"/> the input box is
    /// returned.
    /// </summary>
    /// <remarks>
    /// This method will return a bounding box with zero or negative dimensions if the negative
    /// offset is greater than the smallest box dimension, which is undefined. Use <see
    /// cref="IsEmpty"/> to ensure the box has an area.
    /// </remarks>
    /// <param name="amount">
    /// The offset amount to add to all sides of the box. If the amount is negative, the box will
    /// shrink.
    /// </param>
    /// <returns>A new bounding box instance, or the input box.</returns>
    public Box Grow(double amount)
    {
      return Grow(amount, amount, amount, amount);
    }

    /// <summary>
    /// Expands or shrinks (negative offset) a bounding box using a specified offset length for
    /// each cardinal direction in the box. If the input box is <see cref="Empty"/> or <see
    /// cref="Infinite"/> the input box is returned.
    /// </summary>
    /// <remarks>
    /// This method will return a bounding box with zero or negative dimensions if the negative
    /// offset is greater than the original dimension, which is undefnied behaviour. Use <see
    /// cref="IsEmpty"/> to ensure the resulting box has an area.
    /// </remarks>
    /// <param name="x0Amount">The outward offset for the left side.</param>
    /// <param name="x1Amount">The outward offset for the right side.</param>
    /// <param name="y0Amount">The outward offset for the lower bound.</param>
    /// <param name="y1Amount">The outward offset for the upper bound.</param>
    /// <returns>
    /// A new bounding box instance, or the input box.
    /// </returns>
    public Box Grow(double x0Amount, double x1Amount, double y0Amount, double y1Amount)
    {
      if (IsEmpty) return (this);
      if (IsInfinite) return (this);
      // This goes back through the constructor, so an over-shrunk box has its sides swapped back
      // into order, and is empty if a side collapses to zero.
      return new Box
        (
          X0 - x0Amount,
          X1 + x1Amount,
          Y0 - y0Amount,
          Y1 + y1Amount
        );
    }
    #endregion

    /// <summary>Creates a new box from its sides.</summary>
    /// <param name="x0">The left hand x-coordinate.</param>
    /// <param name="x1">The right hand x-coordinate.</param>
    /// <param name="y0">The bottom y-coordinate.</param>
    /// <param name="y1">The top y-coordinate.</param>
    public Box(double x0, double x1, double y0, double y1)
    {
      if (x0 < x1)
      {
        X0 = x0;
        X1 = x1;
      }
      else
      {
        X0 = x1;
        X1 = x0;
      }

      if (y0 < y1)
      {
        Y0 = y0;
        Y1 = y1;
      }
      else
      {
        Y0 = y1;
        Y1 = y0;
      }

      // Emptiness means a zero width or height. Reversed sides cannot reach this point because
      // they were swapped above.
      IsEmpty = (X0.Equals(X1) || Y0.Equals(Y1));
      // The raw arguments are tested rather than the sorted sides, so reversed infinities such as
      // (+inf, -inf, …) are sorted but not flagged as infinite.
      IsInfinite = double.IsNegativeInfinity(x0) &&
                   double.IsPositiveInfinity(x1) &&
                   double.IsNegativeInfinity(y0) &&
                   double.IsPositiveInfinity(y1);
    }
  }
}
