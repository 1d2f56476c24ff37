/*
 * Immutable 2D point with long coordinates, ordered by X then Y, and comparable and equatable
 * against both integer and floating coordinates. SetX and SetY return new instances instead of
 * mutating.
 */
using System;
using Grasshopper.Extensions;

namespace Grasshopper.Geometry.Clipper
{
    public struct IntegerCoordinate : IComparable<IntegerCoordinate>, IComparable<FloatCoordinate>, IEquatable<IntegerCoordinate>, IEquatable<FloatCoordinate>
    {
        public IntegerCoordinate(int x, int y)
        {
            X = x;
            Y = y;
        }

        public IntegerCoordinate(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntegerCoordinate(FloatCoordinate floatCoordinate)
        {
            // The casts truncate toward zero, so (2.7, -2.7) becomes (2, -2).
            X = (long) floatCoordinate.X;
            Y = (long) floatCoordinate.Y;
        }

        public long X { get; }
        public long Y { get; }

        public IntegerCoordinate SetX(long x) => new IntegerCoordinate(x, Y);
        public IntegerCoordinate SetY(long y) => new IntegerCoordinate(X, y);

        public static bool operator ==(IntegerCoordinate a, IntegerCoordinate b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(IntegerCoordinate a, IntegerCoordinate b) => a.X != b.X || a.Y != b.Y;

        /// <summary>
        /// X decides the order and Y only breaks ties, so (1, 9) sorts before (2, 0).
        /// </summary>
        public int CompareTo(IntegerCoordinate other)
        {
            int comp = X.CompareTo(other.X);

            if (comp == 0)
                comp = Y.CompareTo(other.Y);

            return comp;
        }

        /// <summary>
        /// Same ordering after widening to double, so very large longs may round before comparing.
        /// </summary>
        public int CompareTo(FloatCoordinate other)
        {
            int comp = ((double) X).CompareTo(other.X);

            if (comp == 0)
                comp = ((double) Y).CompareTo(other.Y);

            return comp;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj is IntegerCoordinate) return Equals((IntegerCoordinate) obj);
            if (obj is FloatCoordinate) return Equals((FloatCoordinate) obj);

            return false;
        }

        public bool Equals(IntegerCoordinate other) => X == other.X && Y == other.Y;

        /// <summary>
        /// Matches only when both float coordinates are whole numbers equal to this point: (3.0,
        /// 4.0) equals (3, 4), but (3.5, 4.0) fails the Floor test.
        /// </summary>
        public bool Equals(FloatCoordinate other)
        {
            double fX = Math.Floor(other.X);
            double fY = Math.Floor(other.Y);

            if (!other.X.Equals(fX) || !other.Y.Equals(fY)) return false;

            long X = (long) other.X;
            if (!X.Equals(this.X)) return false;

            long Y = (long) other.Y;
            if (!Y.Equals(this.Y)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Y's hash is scaled before the XOR so the two coordinates do not enter the hash
            // symmetrically.
            return X.GetHashCode() ^ Maths.NthPrime(835) * Y.GetHashCode();
        }
    }
}
