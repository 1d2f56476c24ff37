/*
 * Defines the 2D building blocks of the clipping code: integer-coordinate points and rectangles,
 * their double-precision counterparts, and list types that hold a single path or a set of paths.
 * Conversions between the two point kinds multiply by a scale factor and, on the way to integers,
 * round halves away from zero. Both point types carry an Id that conversions copy and arithmetic
 * combines, but that equality and hashing ignore. A rectangle is non-empty only when left < right
 * and top < bottom, and its constructor taking false builds an inverted sentinel box.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;

using GH2 = Grasshopper2;


namespace Grasshopper2.Geometry.Clipper
{
    // Discrete blocks /////////////////////////////////////////////////////////

    /// <summary>
    /// A discrete point in 2D space.
    /// </summary>
    internal struct PointDiscrete
    {
        public long X;
        public long Y;
        /// <summary>
        /// Tag carried alongside the coordinates: conversions copy it, + and - add or subtract it,
        /// and ==, Equals and GetHashCode ignore it.
        /// </summary>
        public long Id;

        public PointDiscrete(PointDiscrete pt, double scale)
        {
            // Scales, then rounds halves away from zero. With scale 0.5, X = 5 gives 2.5 and
            // becomes 3, while X = -5 gives -2.5 and becomes -3.
            X = (long)Math.Round(pt.X * scale, MidpointRounding.AwayFromZero);
            Y = (long)Math.Round(pt.Y * scale, MidpointRounding.AwayFromZero);
            Id = pt.Id;
        }

        public PointDiscrete(long x, long y, long id = 0)
        {
            X = x; Y = y; Id = id;
        }

        public PointDiscrete(double x, double y, long id = 0)
        {
            // Rounding halves away from zero turns 2.5 into 3 and -2.5 into -3. The default
            // banker's rounding would give 2 and -2.
            X = (long)Math.Round(x, MidpointRounding.AwayFromZero);
            Y = (long)Math.Round(y, MidpointRounding.AwayFromZero);
            Id = id;
        }

        public PointDiscrete(PointContinuous pt)
        {
            X = (long)Math.Round(pt.X, MidpointRounding.AwayFromZero);
            Y = (long)Math.Round(pt.Y, MidpointRounding.AwayFromZero);
            Id = pt.Id;
        }

        public PointDiscrete(PointContinuous pt, double scale)
        {
            X = (long)Math.Round(pt.X * scale, MidpointRounding.AwayFromZero);
            Y = (long)Math.Round(pt.Y * scale, MidpointRounding.AwayFromZero);
            Id = pt.Id;
        }

        /// <summary>
        /// Compares coordinates only, so two points with different Id values are still equal.
        /// </summary>
        public static bool operator ==(PointDiscrete a, PointDiscrete b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(PointDiscrete a, PointDiscrete b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public static PointDiscrete operator +(PointDiscrete a, PointDiscrete b)
        {
            // Id values follow the same arithmetic as the coordinates: (1,2,[3]) + (4,5,[6]) gives
            // (5,7,[9]).
            return new PointDiscrete(a.X + b.X, a.Y + b.Y, a.Id + b.Id);
        }

        public static PointDiscrete operator -(PointDiscrete a, PointDiscrete b)
        {
            return new PointDiscrete(a.X - b.X, a.Y - b.Y, a.Id - b.Id);
        }

        public override readonly string ToString()
        {
            return string.Format("{0},{1} [{2}] ", X, Y, Id);
            
        }

        public override readonly bool Equals(object obj)
        {
            return obj is PointDiscrete discrete && this == discrete;
        }

        public override readonly int GetHashCode()
        {
            // Hashes only X and Y, matching the equality operators that ignore Id.
            return HashCode.Combine<long, long>(this.X, this.Y);
        }
    }

    /// <summary>
    /// A continuous point in 2D space.
    /// </summary>
    internal struct PointContinuous
    {
        public double X;
        public double Y;
        public long Id;

        public PointContinuous(PointDiscrete pt)
        {
            X = pt.X;
            Y = pt.Y;
            Id = pt.Id;
        }

        public PointContinuous(PointDiscrete pt, double scale)
        {
            // Multiplies without rounding. Passing the reciprocal of the scale used when building
            // a PointDiscrete gives back the original value, less whatever that rounding
            // discarded.
            X = pt.X * scale;
            Y = pt.Y * scale;
            Id = pt.Id;
        }

        public PointContinuous(PointContinuous pt, double scale)
        {
            X = pt.X * scale;
            Y = pt.Y * scale;
            Id = pt.Id;
        }

        public PointContinuous(long x, long y, long id = 0)
        {
            X = x; Y = y; Id = id;
        }

        public PointContinuous(double x, double y, long id = 0)
        {
            X = x; Y = y; Id = id;
        }

        public readonly string ToString(int precision = 2)
        {
            return string.Format("{0},{1} [{2}]", X.ToString("F" + precision.ToString()), Y.ToString("F" + precision.ToString()), Id);
        }

        /// <summary>
        /// Zero within the floating point tolerance Clipper uses (1E-12); Clipper keeps its own
        /// test internal.
        /// </summary>
        static bool IsAlmostZero(double value) => Math.Abs(value) <= 1E-12;

        /// <summary>
        /// Two points are equal when each coordinate differs by at most 1E-12, so (1, 1) and (1 +
        /// 5E-13, 1) compare equal. The test is not transitive across chains of nearby points.
        /// </summary>
        public static bool operator ==(PointContinuous lhs, PointContinuous rhs)
        {
            return IsAlmostZero(lhs.X - rhs.X) && IsAlmostZero(lhs.Y - rhs.Y);
        }

        public static bool operator !=(PointContinuous lhs, PointContinuous rhs)
        {
            // Exact negation of ==: true as soon as either coordinate differs by more than 1E-12.
            return !IsAlmostZero(lhs.X - rhs.X) || !IsAlmostZero(lhs.Y - rhs.Y);
        }


        public override readonly bool Equals(object obj)
        {
            return obj is PointContinuous continuous && this == continuous;
        }

        /// <summary>
        /// Mutates in place, so it only changes the variable it is called on. Copies, such as a
        /// list element read through the indexer, are left untouched.
        /// </summary>
        public void Negate()
        {
            X = -X;
            Y = -Y;
        }

        public override readonly int GetHashCode()
        {
            return HashCode.Combine<double, double>(this.X, this.Y);
        }
    }

    /// <summary>
    /// A discrete rectangle in 2D.
    /// </summary>
    internal struct RectDiscrete
    {
        public long left;
        public long top;
        public long right;
        public long bottom;

        public RectDiscrete(long l, long t, long r, long b)
        {
            this.left = l;
            this.top = t;
            this.right = r;
            this.bottom = b;
        }

        /// <summary>
        /// Passing false sets left and top to long.MaxValue and right and bottom to long.MinValue,
        /// which IsValid reports as false and IsEmpty as true. Passing true gives a zero-size box
        /// at the origin.
        /// </summary>
        public RectDiscrete(bool isValid)
        {
            if (isValid)
            {
                left = 0;
                top = 0;
                right = 0;
                bottom = 0;
            }
            else
            {
                left = long.MaxValue;
                top = long.MaxValue;
                right = long.MinValue;
                bottom = long.MinValue;
            }
        }

        public RectDiscrete(RectDiscrete rec)
        {
            left = rec.left;
            top = rec.top;
            right = rec.right;
            bottom = rec.bottom;
        }

        /// <summary>
        /// Setting Width moves right and keeps left fixed; setting Height likewise moves bottom.
        /// </summary>
        public long Width
        {
            readonly get { return right - left; }
            set { right = left + value; }
        }

        public long Height
        {
            readonly get { return bottom - top; }
            set { bottom = top + value; }
        }

        public readonly bool IsEmpty()
        {
            return bottom <= top || right <= left;
        }

        /// <summary>
        /// Checks only left, which is long.MaxValue for the sentinel built with false.
        /// </summary>
        public readonly bool IsValid()
        {
            return left < long.MaxValue;
        }

        public readonly PointDiscrete MidPoint()
        {
            // Integer division truncates toward zero: left 1 and right 4 give X = 2, and -1 with
            // -4 gives -2.
            return new PointDiscrete((left + right) / 2, (top + bottom) / 2);
        }

        /// <summary>
        /// Strict comparisons, so a point lying on an edge or corner is not contained.
        /// </summary>
        public readonly bool Contains(PointDiscrete pt)
        {
            return pt.X > left && pt.X < right &&
                pt.Y > top && pt.Y < bottom;
        }

        /// <summary>
        /// Inclusive comparisons, so a rectangle contains itself and any rectangle sharing its
        /// edges from inside.
        /// </summary>
        public readonly bool Contains(RectDiscrete rec)
        {             
            return rec.left >= left && rec.right <= right &&
                 rec.top >= top && rec.bottom <= bottom;
        }

        /// <summary>
        /// Uses &lt;=, so rectangles that only share an edge or a corner count as intersecting.
        /// RectContinuous.Intersects uses &lt; and does not.
        /// </summary>
        public readonly bool Intersects(RectDiscrete rec)
        {   
            return Math.Max(left, rec.left) <= Math.Min(right, rec.right) &&
                Math.Max(top, rec.top) <= Math.Min(bottom, rec.bottom);
        }

        public readonly PathDiscrete AsPath()
        {
            // Corners run top-left, top-right, bottom-right, bottom-left, and the path is left
            // open: the first corner is not repeated at the end.
            PathDiscrete result = new PathDiscrete(4)
            {
                new PointDiscrete(left, top),
                new PointDiscrete(right, top),
                new PointDiscrete(right, bottom),
                new PointDiscrete(left, bottom)
            };
            return result;
        }
    }

    // Continuous blocks ////////////////////////////////////////////////////////

    /// <summary>
    /// A continuous rectangle in 2D.
    /// </summary>
    internal struct RectContinuous
    {
        public double left;
        public double top;
        public double right;
        public double bottom;

        public RectContinuous(double l, double t, double r, double b)
        {
            this.left = l;
            this.top = t;
            this.right = r;
            this.bottom = b;
        }

        public RectContinuous(RectContinuous rec)
        {
            left = rec.left;
            top = rec.top;
            right = rec.right;
            bottom = rec.bottom;
        }

        /// <summary>
        /// Passing false yields an inverted box. double.MinValue is the most negative finite
        /// double, so right and bottom lie far below left and top and IsEmpty returns true.
        /// </summary>
        public RectContinuous(bool isValid)
        {
            if (isValid)
            {
                left = 0;
                top = 0;
                right = 0;
                bottom = 0;
            }
            else
            {
                left = double.MaxValue;
                top = double.MaxValue;
                right = double.MinValue;
                bottom = double.MinValue;
            }
        }

        public double Width
        {
            readonly get { return right - left; }
            set { right = left + value; }
        }

        public double Height
        {
            readonly get { return bottom - top; }
            set { bottom = top + value; }
        }


        public readonly bool IsEmpty()
        {
            return bottom <= top || right <= left;
        }

        public readonly PointContinuous MidPoint()
        {
            return new PointContinuous((left + right) / 2, (top + bottom) / 2);
        }

        public readonly bool Contains(PointContinuous pt)
        {
            return pt.X > left && pt.X < right && pt.Y > top && pt.Y < bottom;
        }

        public readonly bool Contains(RectContinuous rec)
        {
            return rec.left >= left && rec.right <= right && rec.top >= top && rec.bottom <= bottom;
        }

        /// <summary>
        /// Strict &lt;, so boxes that merely touch along an edge or corner do not intersect.
        /// </summary>
        public readonly bool Intersects(RectContinuous rec)
        {
            return Math.Max(left, rec.left) < Math.Min(right, rec.right) &&
                Math.Max(top, rec.top) < Math.Min(bottom, rec.bottom);
        }

        public readonly PathContinuous AsPath()
        {
            PathContinuous result = new PathContinuous(4)
            {
                new PointContinuous(left, top),
                new PointContinuous(right, top),
                new PointContinuous(right, bottom),
                new PointContinuous(left, bottom)
            };
            return result;
        }
    }

    /// <summary>
    /// A list of discrete points.
    /// Represents a polygon, polyline or curve,
    /// and how those might be concatenated as a hole in a polygon.
    /// </summary>
    internal class PathDiscrete : List<PointDiscrete>
    {
        public PathDiscrete() { }
        /// <summary>
        /// Capacity only presizes the underlying list; the path starts empty. A call with no
        /// arguments binds to the parameterless constructor, not this one.
        /// </summary>
        public PathDiscrete(int capacity = 0) : base(capacity) { }
        public PathDiscrete(IEnumerable<PointDiscrete> path):base(path)
        {

        }

        public override string ToString()
        {
            // Joins each point's text with ", ". Because PointDiscrete.ToString ends in a space,
            // every item is followed by a space before the separating comma.
            return string.Join(", ", this);
        }
    }

    /// <summary>
    /// A list of list of discrete points.
    /// Represents a polygon and holes in a polygon,
    /// multiple polygons 
    /// </summary>
    internal class PathsDiscrete : List<PathDiscrete>
    {
        public PathsDiscrete() { }
        public PathsDiscrete(int capacity = 0) : base(capacity) { }

        public PathsDiscrete(IEnumerable<PathDiscrete> paths) : base(paths) 
        {
        }
        public override string ToString()
        {
            // One path per line, each rendered through PathDiscrete.ToString.
            return string.Join(Environment.NewLine, this);
        }
    }

    internal class PathContinuous : List<PointContinuous>
    {
        public PathContinuous() { }
        public PathContinuous(int capacity = 0) : base(capacity) { }
        public PathContinuous(IEnumerable<PointContinuous> path) : base(path)
        {
        }
        /// <summary>
        /// This is a new overload, not an override, so object.ToString and string interpolation
        /// still produce the list type name. Precision sets fixed decimals per coordinate; 2
        /// renders 1.5 as 1.50.
        /// </summary>
        public string ToString(int precision = 2)
        {
            return String.Join(", ", this.ConvertAll(x => x.ToString(precision)));
        }
    }

    internal class PathsContinuous : List<PathContinuous>
    {
        public PathsContinuous() { }
        public PathsContinuous(int capacity = 0) : base(capacity) { }
        public PathsContinuous(IEnumerable<PathContinuous> paths) : base(paths)
        {
        }

        public string ToString(int precision = 2)
        {
            // ConvertAll renders each path with the given precision, and the results are joined
            // one path per line.
            return String.Join(Environment.NewLine, this.ConvertAll(x => x.ToString(precision)));
        }
    }

}
