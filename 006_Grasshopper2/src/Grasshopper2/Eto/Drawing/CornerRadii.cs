/*
 * An immutable set of four corner radii. Each input is clamped to at least zero, and Smallest,
 * Largest and the AllZero and AllEqual flags are cached at construction. The operators route
 * through Multiply and Add, which build new values with the four-argument constructor, so clamping
 * applies to every result. The values are stored as a four-float array named "r" in upper-left,
 * lower-left, upper-right, lower-right order, and the internal reader constructor reads them back
 * in the same order.
 */
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public readonly struct CornerRadii : IEquatable<CornerRadii>, IStorable
    {
        /// <summary>
        /// True when any corner is non-zero.
        /// </summary>
        private readonly bool _nonZero;
        /// <summary>
        /// True when the four corners are not all equal.
        /// </summary>
        private readonly bool _nonIdentical;

        public CornerRadii(float radius)
        {
            radius = Math.Max(radius, 0);
            UpperLeft = radius;
            LowerLeft = radius;
            UpperRight = radius;
            LowerRight = radius;
            Smallest = radius;
            Largest = radius;

            _nonIdentical = false;
            _nonZero = !radius.Equals(0);
        }

        public CornerRadii(float upperLeft, float lowerLeft, float upperRight, float lowerRight)
        {
            upperLeft = Maths.Max(upperLeft, 0);
            lowerLeft = Maths.Max(lowerLeft, 0);
            upperRight = Maths.Max(upperRight, 0);
            lowerRight = Maths.Max(lowerRight, 0);

            UpperLeft = upperLeft;
            LowerLeft = lowerLeft;
            UpperRight = upperRight;
            LowerRight = lowerRight;
            Smallest = Maths.Min(upperLeft, lowerLeft, upperRight, lowerRight);
            Largest = Maths.Max(upperLeft, lowerLeft, upperRight, lowerRight);

            _nonIdentical = !UpperLeft.Equals(LowerLeft) || !UpperLeft.Equals(UpperRight) || !UpperLeft.Equals(LowerRight);
            if (_nonIdentical)
            {
                // Corners that differ cannot all be zero, so no further check is needed.
                _nonZero = true;
            }
            else
            {
                _nonZero = !UpperLeft.Equals(0);
            }
        }

        internal CornerRadii(IReader reader)
          : this(reader.Number32Array((Name)"r")[0], reader.Number32Array((Name)"r")[1], reader.Number32Array((Name)"r")[2], reader.Number32Array((Name)"r")[3])
        { }

        void IStorable.Store(IWriter writer)
        {
            writer.Number32Array((Name)"r", new float[] { UpperLeft, LowerLeft, UpperRight, LowerRight });
        }

        public static CornerRadii Zero { get; } = new CornerRadii(0f);

        public static CornerRadii operator *(CornerRadii radii, float factor) => radii.Multiply(factor);

        /// <summary>
        /// Division multiplies by the reciprocal: dividing by 2 scales by 0.5.
        /// </summary>
        public static CornerRadii operator /(CornerRadii radii, float divisor) => radii.Multiply(1 / divisor);

        public static CornerRadii operator +(CornerRadii radii, float constant) => radii.Add(constant);

        public static CornerRadii operator +(CornerRadii radii1, CornerRadii radii2) => radii1.Add(radii2);

        /// <summary>
        /// Results clamp at zero: radius 3 minus 5 gives 0.
        /// </summary>
        public static CornerRadii operator -(CornerRadii radii, float constant) => radii.Add(-constant);

        /// <summary>
        /// Lets a single number stand for four equal radii.
        /// </summary>
        public static implicit operator CornerRadii(float radius) => new CornerRadii(radius);

        public static bool operator ==(CornerRadii a, CornerRadii b) => a.Equals(b);

        public static bool operator !=(CornerRadii a, CornerRadii b) => !a.Equals(b);

        public float UpperLeft { get; }

        public float LowerLeft { get; }

        public float UpperRight { get; }

        public float LowerRight { get; }

        /// <summary>
        /// The larger left radius plus 2, with a minimum of 10: radii 4 and 12 give 14, and radius
        /// 3 gives 10.
        /// </summary>
        public float LeftGripWidth => Math.Max(Math.Max(UpperLeft, LowerLeft) + 2, 10);

        /// <summary>
        /// Same rule on the right side, with a minimum of 12.
        /// </summary>
        public float RightGripWidth => Math.Max(Math.Max(UpperRight, LowerRight) + 2, 12);

        public bool AllZero => !_nonZero;

        public bool AllEqual => !_nonIdentical;

        public float Smallest { get; }

        public float Largest { get; }

        public CornerRadii Multiply(float factor)
        {
            // Scaling zeros gives zeros, so the value is returned as is. A negative factor on
            // non-zero radii clamps them to zero.
            if (AllZero)
            {
                return this;
            }

            return new CornerRadii(UpperLeft * factor, LowerLeft * factor, UpperRight * factor, LowerRight * factor);
        }

        public CornerRadii Add(float constant)
        {
            return new CornerRadii(UpperLeft + constant, LowerLeft + constant, UpperRight + constant, LowerRight + constant);
        }

        public CornerRadii Add(CornerRadii radii)
        {
            return new CornerRadii(UpperLeft + radii.UpperLeft, LowerLeft + radii.LowerLeft, UpperRight + radii.UpperRight, LowerRight + radii.LowerRight);
        }

        public CornerRadii Min(CornerRadii other)
        {
            return new CornerRadii(Math.Min(UpperLeft, other.UpperLeft), Math.Min(LowerLeft, other.LowerLeft), Math.Min(UpperRight, other.UpperRight), Math.Min(LowerRight, other.LowerRight));
        }

        public CornerRadii Max(CornerRadii other)
        {
            return new CornerRadii(Math.Max(UpperLeft, other.UpperLeft), Math.Max(LowerLeft, other.LowerLeft), Math.Max(UpperRight, other.UpperRight), Math.Max(LowerRight, other.LowerRight));
        }

        public CornerRadii Clip(float min, float max)
        {
            // The bounds may come in either order: Clip(10, 2) clips to 2..10. A non-positive
            // upper bound gives Zero.
            Maths.Sort(ref min, ref max);
            if (max <= 0)
            {
                return Zero;
            }

            return new CornerRadii(UpperLeft.Clip(min, max), LowerLeft.Clip(min, max), UpperRight.Clip(min, max), LowerRight.Clip(min, max));
        }

        public CornerRadii WithRadii(float? upperLeft = null, float? lowerLeft = null, float? upperRight = null, float? lowerRight = null)
        {
            // A null argument keeps the current corner: WithRadii(upperLeft: 5) changes only the
            // upper-left corner.
            float r0 = upperLeft.GetValueOrDefault(UpperLeft);
            float r1 = lowerLeft.GetValueOrDefault(LowerLeft);
            float r2 = upperRight.GetValueOrDefault(UpperRight);
            float r3 = lowerRight.GetValueOrDefault(LowerRight);
            return new CornerRadii(r0, r1, r2, r3);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (obj is CornerRadii radii)
            {
                return Equals(radii);
            }
            return false;
        }

        /// <summary>
        /// Exact float equality on each corner.
        /// </summary>
        public bool Equals(CornerRadii other)
        {
            if (UpperLeft.Equals(other.UpperLeft))
            {
                if (LowerLeft.Equals(other.LowerLeft))
                {
                    if (UpperRight.Equals(other.UpperRight))
                    {
                        return LowerRight.Equals(other.LowerRight);
                    }
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Each corner's hash is XORed with a different Maths.NthPrime value, and the results
            // are multiplied together.
            return Maths.NthPrime(20)
            * (Maths.NthPrime(30) ^ UpperLeft.GetHashCode())
            * (Maths.NthPrime(50) ^ LowerLeft.GetHashCode())
            * (Maths.NthPrime(70) ^ UpperRight.GetHashCode())
            * (Maths.NthPrime(90) ^ LowerRight.GetHashCode());
        }
    }
}
