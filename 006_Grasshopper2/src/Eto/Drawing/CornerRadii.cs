using System;
using Grasshopper2;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Eto.Drawing
{
  /// <summary>
  /// Immutable corner radii.
  /// </summary>
  public readonly struct CornerRadii : IEquatable<CornerRadii>, IStorable
  {
    /// <value>
    /// CornerRadii, which are all zero.
    /// </value>
    public static CornerRadii Zero { get; } = new CornerRadii(0);
    /// <summary>
    /// These flags are computed once in the constructor and back AllZero and AllEqual.
    /// </summary>
    private readonly bool _nonZero;
    private readonly bool _nonIdentical;

    #region Construction

    /// <summary>
    /// Initialises a new instance of the <see cref="CornerRadii"/> struct. All radii given will be made greater than or equal to zero.
    /// <para>This function runs in constant time.</para>
    /// </summary>
    public CornerRadii(float radius)
    {
      // Negative radii clamp to zero: -4 becomes 0.
      radius = Math.Max(radius, 0);
      UpperLeft = radius;
      LowerLeft = radius;
      UpperRight = radius;
      LowerRight = radius;
      Smallest = radius;
      Largest = radius;
      _nonIdentical = false;
      // A default CornerRadii has _nonZero false, so default(CornerRadii) reports AllZero, like
      // Zero.
      _nonZero = !radius.Equals(0.0f);
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="CornerRadii"/> struct. All radii given will be made greater than or equal to zero.
    /// <para>This function runs in constant time.</para>
    /// </summary>
    public CornerRadii(float upperLeft, float lowerLeft, float upperRight, float lowerRight)
    {
      // Each corner is clamped to zero or more on its own.
      UpperLeft = Maths.Max(upperLeft, 0.0f);
      LowerLeft = Maths.Max(lowerLeft, 0.0f);
      UpperRight = Maths.Max(upperRight, 0.0f);
      LowerRight = Maths.Max(lowerRight, 0.0f);
      // Smallest and Largest use the clamped corners, so they always match a stored corner.
      Smallest = Maths.Min(UpperLeft, LowerLeft, UpperRight, LowerRight);
      Largest = Maths.Max(UpperLeft, LowerLeft, UpperRight, LowerRight);
      _nonIdentical = !(UpperLeft.Equals(LowerLeft) && UpperLeft.Equals(UpperRight) && UpperLeft.Equals(LowerRight));
      // Radii that differ cannot all be zero, so non-identical means non-zero.
      if (_nonIdentical)
      {
        _nonZero = true;
      }
      else
      {
        _nonZero = !UpperLeft.Equals(0.0f);
      }
    }

    /// <summary>
    /// Loads a new instance of the <see cref="CornerRadii"/> struct.
    /// </summary>
    internal CornerRadii(IReader reader)
      : this(reader.Number32Array((Name)"r")[0], reader.Number32Array((Name)"r")[1], reader.Number32Array((Name)"r")[2], reader.Number32Array((Name)"r")[3])
    { }

    void IStorable.Store(IWriter writer)
    {
      // Store order is upper-left, lower-left, upper-right, lower-right, which the reading
      // constructor relies on.
      writer.Number32Array((Name)"r", new float[4] { UpperLeft, LowerLeft, UpperRight, LowerRight });
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static CornerRadii operator *(CornerRadii radii, float factor)
    {
      return radii.Multiply(factor);
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static CornerRadii operator /(CornerRadii radii, float divisor)
    {
      // A zero divisor gives an infinite factor; for all-zero radii Multiply returns them
      // unchanged before multiplying.
      return radii.Multiply(1.0f / divisor);
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static CornerRadii operator +(CornerRadii radii, float constant)
    {
      return radii.Add(constant);
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static CornerRadii operator +(CornerRadii radii1, CornerRadii radii2)
    {
      return radii1.Add(radii2);
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static CornerRadii operator -(CornerRadii radii, float constant)
    {
      // Subtracting past zero clamps each corner at zero: radius 3 minus 5 gives 0.
      return radii.Add(-constant);
    }

    /// <summary>
    /// <para>Runs in constant time.</para>
    /// </summary>
    public static implicit operator CornerRadii(float radius)
    {
      return new CornerRadii(radius);
    }

    #endregion

    #region Named properties

    /// <value>
    /// The radius for the upper-left corner.
    /// </value>
    public float UpperLeft { get; }

    /// <value>
    /// The radius for the upper-right corner.
    /// </value>
    public float UpperRight { get; }

    /// <value>
    /// The radius for the lower-right corner.
    /// </value>
    public float LowerRight { get; }

    /// <value>
    /// The radius for the lower-left corner.
    /// </value>
    public float LowerLeft { get; }

    /// <value>
    /// Stretch of the left side of the rectangle where grips can be installed = greater of <see cref="UpperLeft"/> and <see cref="LowerLeft"/> + 2, but at least 10.
    /// </value>
    public float LeftGripWidth => Math.Max(Math.Max(UpperLeft, LowerLeft) + 2, 10);

    /// <value>
    /// Stretch of the right side of the rectangle where grips can be installed = greater of <see cref="UpperRight"/> and <see cref="LowerRight"/> + 2, but at least 12.
    /// </value>
    public float RightGripWidth => Math.Max(Math.Max(UpperRight, LowerRight) + 2, 12);

    /// <value>
    /// Do all four corners have no radius?
    /// </value>
    public bool AllZero => !_nonZero;

    /// <value>
    /// Are all four radii the same?
    /// <para>This function runs in constant time.</para>
    /// </value>
    public bool AllEqual => !_nonIdentical;

    /// <value>
    /// The smallest of the four radii.
    /// </value>
    public float Smallest { get; }

    /// <value>
    /// The largest of the four radii.
    /// </value>
    public float Largest { get; }

    #endregion

    /// <returns>
    /// Modified <see cref="CornerRadii"/>, where the values for each corner are multiplied by <paramref name="factor"/>.
    /// If <see cref="AllZero"/> is <c>true</c>, <c>this</c> is returned.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Multiply(float factor)
    {
      // All-zero radii stay zero under any finite factor, so the multiplication is skipped.
      if (AllZero)
      {
        return this;
      }
      return new CornerRadii(UpperLeft * factor, LowerLeft * factor, UpperRight * factor, LowerRight * factor);
    }

    /// <returns>
    /// Modified <see cref="CornerRadii"/>, where the values for each corner are increased by <paramref name="constant"/>.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Add(float constant)
    {
      return new CornerRadii(UpperLeft + constant, LowerLeft + constant, UpperRight + constant, LowerRight + constant);
    }

    /// <returns>
    /// Modified <see cref="CornerRadii"/>, where the values for each corner are increased each corresponding one in <paramref name="radii"/>.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Add(CornerRadii radii)
    {
      return new CornerRadii(UpperLeft + radii.UpperLeft, LowerLeft + radii.LowerLeft, UpperRight + radii.UpperRight, LowerRight + radii.LowerRight);
    }

    /// <returns>
    /// Representing radii with the minimal value per corner: this corner if lower than <paramref name="other"/>'s corners, or
    /// <paramref name="other"/>'s corner if lower than value per corner.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Min(CornerRadii other)
      => new CornerRadii(
        Math.Min(UpperLeft, other.UpperLeft),
        Math.Min(LowerLeft, other.LowerLeft),
        Math.Min(UpperRight, other.UpperRight),
        Math.Min(LowerRight, other.LowerRight)
      );

    /// <returns>
    /// Representing radii with the larger value per corner: this corner if larger than <paramref name="other"/>'s corners, or
    /// <paramref name="other"/>'s corner if larger than value per corner.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Max(CornerRadii other)
      => new CornerRadii(
          Math.Max(UpperLeft, other.UpperLeft),
          Math.Max(LowerLeft, other.LowerLeft),
          Math.Max(UpperRight, other.UpperRight),
          Math.Max(LowerRight, other.LowerRight)
        );

    /// <returns>
    /// Radii with all radii clipped between <paramref name="min"/> and <paramref name="max"/>.
    /// If <paramref name="max"/> is not positive, <see cref="Zero"/> is returned.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii Clip(float min, float max)
    {
      // The bounds are sorted, so Clip(10, 2) acts like Clip(2, 10).
      Maths.Sort(ref min, ref max);
      // A max of zero or below would clip every corner to zero or below, so Zero is returned
      // directly.
      if (max <= 0)
      {
        return Zero;
      }
      return new CornerRadii(UpperLeft.Clip(min, max), LowerLeft.Clip(min, max), UpperRight.Clip(min, max), LowerRight.Clip(min, max));
    }

    #region Immutable setters

    /// <returns>
    /// Copy of <c>this</c> with the values for <see cref="UpperLeft"/>, <see cref="LowerLeft"/>, <see cref="UpperRight"/>, <see cref="LowerRight"/>
    /// supplemented if given, or unchanged if not.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public CornerRadii WithRadii(float? upperLeft = null, float? lowerLeft = null, float? upperRight = null, float? lowerRight = null)
      => new CornerRadii(upperLeft ?? UpperLeft, lowerLeft ?? LowerLeft, upperRight ?? UpperRight, lowerRight ?? LowerRight);

    #endregion

    #region Equality

    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> represent equal <see cref="CornerRadii"/> (i. e. all corners are equal).
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public static bool operator ==(CornerRadii a, CornerRadii b)
    {
      return a.Equals(b);
    }

    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> represent different <see cref="CornerRadii"/> (i. e. not all corners are equal).
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public static bool operator !=(CornerRadii a, CornerRadii b)
    {
      return !a.Equals(b);
    }

    /// <returns>
    /// <c>true</c> if <paramref name="obj"/> is a <see cref="CornerRadii"/> corresponding to this one, otherwise <c>false</c>.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public override bool Equals(object obj)
    {
      if (obj is null)
      {
        return false;
      }
      if (obj is CornerRadii that)
      {
        return Equals(that);
      }
      return false;
    }

    /// <returns>
    /// <c>true</c> if all corners of <paramref name="other"/> are equal to the corresponding ones in <c>this</c>.
    /// <para>This function runs in constant time.</para>
    /// </returns>
    public bool Equals(CornerRadii other)
    {
      // Only the four corners are compared; the cached flags and extremes follow from them.
      if (UpperLeft.Equals(other.UpperLeft) && LowerLeft.Equals(other.LowerLeft) && UpperRight.Equals(other.UpperRight) && LowerRight.Equals(other.LowerRight))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Combines the hash codes of the four radii with prime numbers.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        // unchecked lets the products wrap on overflow instead of throwing.
        return Maths.NthPrime(20) * (Maths.NthPrime(30) ^ UpperLeft.GetHashCode()) * (Maths.NthPrime(50) ^ LowerLeft.GetHashCode()) * (Maths.NthPrime(70) ^ UpperRight.GetHashCode()) * (Maths.NthPrime(90) ^ LowerRight.GetHashCode());
      }
    }

    #endregion
  }
}
