/*
 * Immutable axis-aligned rectangle over doubles, with flags for empty (zero width or height) and
 * infinite extent that are fixed at construction. The constructor orders each pair of bounds, so
 * X0 ≤ X1 and Y0 ≤ Y1 hold for every instance, and the other members rely on that. Union,
 * Intersection, Grow and Area handle empty and infinite boxes as special cases before they touch
 * coordinates. Implicit conversions carry boxes to and from Eto RectangleF.
 */
using System;

namespace Grasshopper2.Imaging.Raycasting
{
  public struct Box
  {
    /// <summary>
    /// Reversed bounds are swapped, so Box(5, 1, 0, 2) stores X0=1 and X1=5.
    /// </summary>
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

      // Zero width or zero height alone makes the box empty, even when the other axis has a
      // finite, non-zero extent.
      IsEmpty = X0.Equals(X1) || Y0.Equals(Y1);
      // The test uses the raw arguments, so a box counts as infinite only when each axis gets -∞
      // as its first bound and +∞ as its second.
      IsInfinite = double.IsNegativeInfinity(x0)
                   && double.IsPositiveInfinity(x1)
                   && double.IsNegativeInfinity(y0)
                   && double.IsPositiveInfinity(y1);
    }

    public static Box Infinite => new Box(double.NegativeInfinity,
      double.PositiveInfinity,
      double.NegativeInfinity,
      double.PositiveInfinity);

    public static Box Empty => new Box(0.0, 0.0, 0.0, 0.0);

    /// <summary>
    /// Infinite boxes map explicitly to infinite float sides. Every other box has each bound
    /// narrowed to float.
    /// </summary>
    public static implicit operator global::Eto.Drawing.RectangleF(Box box)
    {
      if (box.IsInfinite)
      {
        return global::Eto.Drawing.RectangleF.FromSides(float.NegativeInfinity,
          float.NegativeInfinity,
          float.PositiveInfinity,
          float.PositiveInfinity);
      }

      return global::Eto.Drawing.RectangleF.FromSides((float) box.X0, (float) box.Y0, (float) box.X1, (float) box.Y1);
    }

    public static implicit operator Box(global::Eto.Drawing.RectangleF box)
    {
      return new Box(box.Left, box.Right, box.Top, box.Bottom);
    }

    /// <summary>
    /// Every empty box equals every other empty box, whatever its coordinates. Otherwise all four
    /// bounds must match exactly.
    /// </summary>
    public static bool operator ==(Box a, Box b)
    {
      if (a.IsEmpty)
        return b.IsEmpty;
      if (b.IsEmpty)
        return false;

      return a.X0.Equals(b.X0)
             && a.X1.Equals(b.X1)
             && a.Y0.Equals(b.Y0)
             && a.Y1.Equals(b.Y1);
    }

    public static bool operator !=(Box a, Box b)
    {
      if (a.IsEmpty)
        return !b.IsEmpty;
      if (b.IsEmpty)
        return true;

      return !a.X0.Equals(b.X0)
             || !a.X1.Equals(b.X1)
             || !a.Y0.Equals(b.Y0)
             || !a.Y1.Equals(b.Y1);
    }

    public override string ToString()
    {
      if (IsEmpty)
        return "empty";

      return string.Format("{0:0.##} → {1:0.##}, {2:0.##} → {3:0.##})", X0, X1, Y0, Y1);
    }

    public override bool Equals(object obj) => obj is Box && (Box) obj == this;

    /// <summary>
    /// Empty boxes all hash to 0, which matches the equality rule that treats them as one value.
    /// </summary>
    public override int GetHashCode()
    {
      if (IsEmpty)
        return 0;

      return X0.GetHashCode() ^ Maths.NthPrime(13)
                              ^ X1.GetHashCode() ^ Maths.NthPrime(38)
                              ^ Y0.GetHashCode() ^ Maths.NthPrime(62)
                              ^ Y1.GetHashCode() ^ Maths.NthPrime(97);
    }

    /// <summary>
    /// Empty boxes are skipped, and the first infinite box is returned at once. The union of
    /// (0,2,0,1) and (1,5,-3,0) grows the bounds to (0,5,-3,1).
    /// </summary>
    public static Box Union(params Box[] boxes)
    {
      if (boxes == null || boxes.Length == 0)
        return Empty;

      double minX = double.MaxValue, maxX = double.MinValue;
      double minY = double.MaxValue, maxY = double.MinValue;

      for (int b = 0; b < boxes.Length; b++)
      {
        Box box = boxes[b];
        if (box.IsEmpty)
          continue;

        if (box.IsInfinite)
          return box;


        minX = System.Math.Min(minX, box.X0);
        maxX = System.Math.Max(maxX, box.X1);
        minY = System.Math.Min(minY, box.Y0);
        maxY = System.Math.Max(maxY, box.Y1);
      }

      // This is true only when every box was skipped as empty, because any kept box sets minX ≤
      // maxX.
      if (minX > maxX)
        return Empty;

      return new Box(minX, maxX, minY, maxY);
    }

    /// <summary>
    /// Narrows the result to the overlap of the non-empty, finite boxes. Empty and infinite inputs
    /// are ignored instead of constraining the result. (0,4,0,4) with (2,6,1,3) gives (2,4,1,3).
    /// </summary>
    public static Box Intersection(params Box[] boxes)
    {
      if (boxes == null || boxes.Length == 0)
        return Empty;

      double minX = double.MinValue, maxX = double.MaxValue;
      double minY = double.MinValue, maxY = double.MaxValue;

      int changes = 0;

      for (int b = 0; b < boxes.Length; b++)
      {
        Box box = boxes[b];
        if (box.IsEmpty || box.IsInfinite)
          continue;

        minX = System.Math.Max(minX, box.X0);
        maxX = System.Math.Min(maxX, box.X1);
        minY = System.Math.Max(minY, box.Y0);
        maxY = System.Math.Min(maxY, box.Y1);

        // Boxes that only touch along an edge already give Empty here, because the test uses >=.
        if (minX >= maxX || minY >= maxY)
          return Empty;

        changes++;
      }

      // When the input holds nothing but empty or infinite boxes, the result is Empty, not
      // Infinite.
      if (changes == 0)
        return Empty;

      return new Box(minX, maxX, minY, maxY);
    }

    public bool IsEmpty { get; }

    public bool IsInfinite { get; }

    public double Area
    {
      get
      {
        if (IsEmpty)
          return 0.0;
        if (IsInfinite)
          return double.PositiveInfinity;

        return (X1 - X0) * (Y1 - Y0);
      }
    }

    /// <summary>
    /// Returns -1 outside, 0 on the boundary and +1 strictly inside. For a box of 0..10 by 0..10,
    /// (10,5) gives 0 and (5,5) gives +1. An infinite box contains every point.
    /// </summary>
    public int IsCoincident(double x, double y)
    {
      if (IsEmpty)
        return -1;
      if (IsInfinite)
        return +1;

      if (x < X0 || x > X1)
        return -1;

      if (y < Y0 || y > Y1)
        return -1;

      if (x.Equals(X0) || x.Equals(X1))
        return 0;

      if (y.Equals(Y0) || y.Equals(Y1))
        return 0;

      return +1;
    }

    public double X0 { get; }

    public double X1 { get; }

    public double Y0 { get; }

    public double Y1 { get; }

    public Box Grow(double amount)
    {
      return Grow(amount, amount, amount, amount);
    }

    /// <summary>
    /// Negative amounts shrink the box. If they push the edges past each other, the constructor
    /// swaps the bounds instead of producing an inverted box.
    /// </summary>
    public Box Grow(double x0Amount, double x1Amount, double y0Amount, double y1Amount)
    {
      if (IsEmpty)
        return this;

      if (IsInfinite)
        return this;

      return new Box(X0 - x0Amount,
        X1 + x1Amount,
        Y0 - y0Amount,
        Y1 + y1Amount);
    }
  }
}
