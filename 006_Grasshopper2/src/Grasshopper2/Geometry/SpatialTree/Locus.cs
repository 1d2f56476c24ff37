/*
 * Immutable three-component vector used for both points and directions, with its length computed
 * once in the constructor. Every operator builds its result through that constructor, so a NaN
 * component makes the whole result unset and an infinite one makes it fully positive-infinite.
 * Implicit conversions let it stand in for Rhino's Point3d and Vector3d.
 */
using System;
using MathNet.Numerics;
using Rhino.Geometry;
using Eto.Drawing;

namespace Grasshopper2.Geometry.SpatialTree
{
    public struct Locus
    {
        /// <summary>
        /// z defaults to 0, so two-argument loci lie in the XY plane. NaN wins over infinity: (NaN,
        /// ∞, 0) becomes unset, and (1, -∞, 0) becomes (+∞, +∞, +∞), losing the sign.
        /// </summary>
        public Locus(double x, double y, double z = 0)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z))
            {
                X = double.NaN;
                Y = double.NaN;
                Z = double.NaN;
                Length = double.NaN;
            }
            else if (double.IsInfinity(x) || double.IsInfinity(y) || double.IsInfinity(z))
            {
                X = double.PositiveInfinity;
                Y = double.PositiveInfinity;
                Z = double.PositiveInfinity;
                Length = double.PositiveInfinity;
            }
            else
            {
                X = x;
                Y = y;
                Z = z;
                Length = Math.Sqrt(x * x + y * y + z * z);
            }
        }

        public Locus(Point3d point) : this(point.X, point.Y, point.Z) { }

        #region statics

        public static Locus Zero => new Locus(0.0, 0.0, 0.0);

        public static Locus UnitX => new Locus(1.0, 0.0, 0.0);

        public static Locus UnitY => new Locus(0.0, 1.0, 0.0);

        public static Locus UnitZ => new Locus(0.0, 0.0, 1.0);

        public static Locus Unset => new Locus(double.NaN, double.NaN, double.NaN);

        public static Locus Infinite => new Locus(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
        #endregion

        #region operators
        public static Locus operator +(Locus a, Locus b) => new Locus(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Locus operator -(Locus a, Locus b) => new Locus(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Locus operator -(Locus a) => new Locus(-a.X, -a.Y, -a.Z);

        public static Locus operator *(Locus vector, double factor) => new Locus(vector.X * factor, vector.Y * factor, vector.Z * factor);

        public static Locus operator *(double factor, Locus vector) => new Locus(vector.X * factor, vector.Y * factor, vector.Z * factor);

        /// <summary>
        /// Precision.NumbersBetween counts the representable doubles between factor and zero, so
        /// any factor within 1000 steps of zero throws, not only an exact zero. Otherwise the
        /// components are multiplied by the reciprocal.
        /// </summary>
        public static Locus operator /(Locus vector, double factor)
        {
            if (Precision.NumbersBetween(factor, 0.0) < 1000) throw new DivideByZeroException();

            factor = 1.0 / factor;
            return new Locus(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }

        /// <summary>
        /// Dot product. The ^ operator below is the cross product, so UnitX ^ UnitY gives UnitZ.
        /// </summary>
        public static double operator *(Locus a, Locus b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Locus operator ^(Locus a, Locus b) =>
            new Locus(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static implicit operator Point3d(Locus vector) => new Point3d(vector.X, vector.Y, vector.Z);
        public static implicit operator Locus(Point3d point) => new Locus(point.X, point.Y, point.Z);

        public static implicit operator Vector3d(Locus vector) => new Vector3d(vector.X, vector.Y, vector.Z);
        public static implicit operator Locus(Vector3d vector) => new Locus(vector.X, vector.Y, vector.Z);
        #endregion

        #region conversions

        public PointF ToPointF() => new PointF((float)X, (float)Y);
        #endregion

        #region properties
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        /// <summary>
        /// Squared length, computed from the stored Length rather than from the components.
        /// </summary>
        public double Norm => Length * Length;

        /// <summary>
        /// Gets the length of this vector.
        /// </summary>
        public double Length { get; }

        public bool IsUnset => double.IsNaN(X);

        public bool IsInfinite => double.IsInfinity(X);

        /// <summary>
        /// Exact comparison: only a length of exactly zero counts.
        /// </summary>
        public bool IsZero => Length.Equals(0.0);
        #endregion

        public override string ToString()
        {
            return IsUnset ? "(unset)" :
                IsInfinite ? "(infinite)" : $"({X:0.000}, {Y:0.000}, {Z:0.000})";
        }

        #region Operations
        /// <summary>
        /// Gets a unitized copy of this vector.
        /// </summary>
        /// <returns>A unit vector along this vector's direction.</returns>
        public Locus Normalise()
        {
            // Zero vectors and vectors within 1e-12 of unit length come back unchanged. (3, 4, 0)
            // has length 5 and becomes (0.6, 0.8, 0).
            if (Length.Equals(0.0)) return this;
            if (Length > 0.999999999999 && Length < 1.000000000001) return this;
            if (Math.Abs(Length) < 1.0e-15) return this; // Avoid divisions by zero.

            // For an infinite locus the reciprocal is 0, and infinity times zero is NaN, so the
            // result comes back unset.
            double l = 1.0 / Length;
            return new Locus(X * l, Y * l, Z * l);
        }

        public Locus To2D() => new Locus(X, Y, 0);

        /// <summary>Calculates squared distance between this locus and another.</summary>
        public double QuadranceTo(Locus other)
        {
            double x = X - other.X;
            double y = Y - other.Y;
            double z = Z - other.Z;
            return x * x + y * y + z * z;
        }

        /// <summary>Calculates distance between this locus and another.</summary>
        public double DistanceTo(Locus other) => Math.Sqrt(QuadranceTo(other));

        /// <summary>
        /// Gets angle between two unit vectors (in the plane they define) in radians.
        /// Returns a value between 0 and Pi.
        /// </summary>
        public double AngleTo(Locus other)
        {
            // For unit vectors the chord d between them equals 2·sin(θ/2), so θ = 2·asin(d/2).
            // Perpendicular axes give d = √2 and θ = π/2.
            Locus a = Normalise();
            Locus b = other.Normalise();
            double d = a.DistanceTo(b);
            return 2.0 * Math.Asin(0.5 * d);
        }
        #endregion
    }
}
