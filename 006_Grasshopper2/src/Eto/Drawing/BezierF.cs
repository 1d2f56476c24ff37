using Grasshopper2;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Raycasting;
using MathNet.Numerics;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Eto.Drawing
{
    /// <summary>
    /// Represents an immutable bezier curve in 2D space.
    /// </summary>
    /// <remarks>
    /// While Bezier curves can be defined in arbitrary order, this class consistently assumes that the curve starts at P0 and ends at P3.
    /// </remarks>
    public readonly struct BezierF
    {
        /// <summary>
        /// Stored inverted so that default(BezierF) reads as empty: every field defaults to false
        /// or zero, and its length table is null.
        /// </summary>
        private readonly bool _notEmpty;

        #region bezier characteristics

        /// <summary>
        /// Control points P0 to P3, in curve order.
        /// </summary>
        private readonly PointF bzp;
        private readonly PointF bzq;
        private readonly PointF bzr;
        private readonly PointF bzs;

        /// <summary>
        /// Unit end directions, P0 toward P1 and P2 toward P3; empty when all four control points
        /// coincide.
        /// </summary>
        private readonly SizeF bzt;
        private readonly SizeF bzu;

        /// <summary>
        /// Tight bounds including interior extremes, computed once in the constructor.
        /// </summary>
        private readonly RectangleF bzv;

        #endregion

        #region polyline segments

        /// <summary>
        /// The length table has _lutSamples + 1 entries, one per step of 1/512 in t, so table[i] is
        /// the chord length up to t = i/512.
        /// </summary>
        private const int _lutSamples = 512;
        /// <summary>
        /// Lazy, so curves that never ask for length or arc parameters never pay for 512
        /// evaluations.
        /// </summary>
        private readonly Lazy<float[]> _lutMap;
        #endregion

        #region constructors

        /// <summary>
        /// Initialize a new cubic Bezier curve from 4 control points.
        /// </summary>
        /// <param name="p0">Curve start point.</param>
        /// <param name="p1">First control point.</param>
        /// <param name="p2">Second control point.</param>
        /// <param name="p3">Curve end point.</param>
        public BezierF(PointF p0, PointF p1, PointF p2, PointF p3)
        {
            bzp = p0;
            bzq = p1;
            bzr = p2;
            bzs = p3;

            // Coincident control points would make Unitize divide by zero and leave the extrema
            // solver nothing to find.
            bool empty = p0.Equals(p1) && p0.Equals(p2) && p0.Equals(p3);

            _notEmpty = !empty;

            if (empty)
            {
                bzt = SizeF.Empty;
                bzu = SizeF.Empty;

                bzv = new RectangleF(p0, SizeF.Empty);
            }
            else
            {
                bzt = p0.SizeTo(p1).Unitize();
                bzu = p2.SizeTo(p3).Unitize();

                bzv = ComputeBoundingBox(p0, p1, p2, p3);
            }


            // The lambda captures the points rather than this, because a struct constructor cannot
            // capture this.
            _lutMap = new Lazy<float[]>(() => GenerateLengthTable(p0, p1, p2, p3));
        }

        /// <summary>
        /// Initialize a new quadratic Bezier curve from 3 control points.
        /// </summary>
        /// <param name="p0">Curve start point.</param>
        /// <param name="p1">Control point.</param>
        /// <param name="p2">Curve end point.</param>
        public BezierF(PointF p0, PointF p1, PointF p2)
            : this(p0, new PointF((p0.X + 2.0f * p1.X) / 3.0f, (p0.Y + 2.0f * p1.Y) / 3.0f), new PointF((2.0f * p1.X + p2.X) / 3.0f, (2.0f * p1.Y + p2.Y) / 3.0f), p2) { }

        /// <summary>
        /// Initialize a new cubic Bezier curve from 4 control points.
        /// </summary>
        /// <param name="x0">Curve start point X coordinate.</param>
        /// <param name="y0">Curve start point Y coordinate.</param>
        /// <param name="x1">First control point X coordinate.</param>
        /// <param name="y1">First control point Y coordinate.</param>
        /// <param name="x2">Second control point X coordinate.</param>
        /// <param name="y2">Second control point Y coordinate.</param>
        /// <param name="x3">Curve end point X coordinate.</param>
        /// <param name="y3">Curve end point Y coordinate.</param>
        public BezierF(float x0, float y0,
            float x1, float y1,
            float x2, float y2,
            float x3, float y3)
            : this(new PointF(x0, y0), new PointF(x1, y1), new PointF(x2, y2), new PointF(x3, y3)) { }

        #endregion

        #region static operations

        /// <summary>
        /// Starts from the end points, then widens by the interior extremes in x and y where dx/dt
        /// or dy/dt is zero for t in (0,1).
        /// </summary>
        static RectangleF ComputeBoundingBox(PointF p0, PointF p1, PointF p2, PointF p3)
        {
            float x0, x1;
            if (p0.X < p3.X) { x0 = p0.X; x1 = p3.X; }
            else { x0 = p3.X; x1 = p0.X; }

            float y0, y1;
            if (p0.Y < p3.Y) { y0 = p0.Y; y1 = p3.Y; }
            else { y0 = p3.Y; y1 = p0.Y; }

            float t0, t1;

            // t0 and t1 are reused here for the x-axis roots; xt0 and xt1 below hold the y-axis
            // roots despite their names.
            var hzeroes = FindZeroes(p0.X, p1.X, p2.X, p3.X, out t0, out t1);
            float xt0, xt1;
            if (hzeroes > 0 && t0 > 0.0f && t0 < 1.0f)
            {
                var xtp = EvaluateBezier(t0, p0, p1, p2, p3);
                // Else-if is enough because the box starts from the end points, so a point cannot
                // sit below x0 and above x1 at once.
                if (xtp.X < x0) { x0 = xtp.X; }
                else if (xtp.X > x1) { x1 = xtp.X; }
            }
            if (hzeroes > 1 && t1 > 0.0f && t1 < 1.0f)
            {
                var xtp = EvaluateBezier(t1, p0, p1, p2, p3);
                if (xtp.X < x0) { x0 = xtp.X; }
                else if (xtp.X > x1) { x1 = xtp.X; }
            }

            int vzeroes = FindZeroes(p0.Y, p1.Y, p2.Y, p3.Y, out xt0, out xt1);
            if (vzeroes > 0 && xt0 > 0.0f && xt0 < 1.0f)
            {
                var xtp = EvaluateBezier(xt0, p0, p1, p2, p3);
                if (xtp.Y < y0) { y0 = xtp.Y; }
                else if (xtp.Y > y1) { y1 = xtp.Y; }
            }
            if (vzeroes > 1 && xt1 > 0.0f && xt1 < 1.0f)
            {
                var xtp = EvaluateBezier(xt1, p0, p1, p2, p3);
                if (xtp.Y < y0) { y0 = xtp.Y; }
                else if (xtp.Y > y1) { y1 = xtp.Y; }
            }

            return RectangleF.FromSides(x0, y0, x1, y1);
        }

        /// <summary>
        /// Exact end-point returns avoid rounding drift, so PointAt(0) equals P0 and PointAt(1)
        /// equals P3 bit for bit.
        /// </summary>
        static PointF EvaluateBezier(float t, PointF p0, PointF p1, PointF p2, PointF p3)
        {
            if (t.Equals(0.0f)) return p0;
            if (t.Equals(1.0f)) return p3;

            // Worked in double and narrowed at the end. For t = 0.5 the weights are 0.125, 0.375,
            // 0.375 and 0.125.
            double A = 1.0 - t;
            double B = A * A * A;
            double C = 3.0 * A * A * t;
            double D = 3.0 * A * t * t;
            double E = (double)t * t * t;

            var x = B * p0.X + C * p1.X + D * p2.X + E * p3.X;
            var y = B * p0.Y + C * p1.Y + D * p2.Y + E * p3.Y;

            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// This is the raw derivative, not unit length.
        /// </summary>
        static SizeF EvaluateTangent(float t, PointF p0, PointF p1, PointF p2, PointF p3)
        {
            if (t.Equals(0.0f)) return 3.0f * p0.SizeTo(p1);
            if (t.Equals(1.0f)) return 3.0f * p2.SizeTo(p3);

            double A = 1.0f - t;
            double B = 3.0 * A * A;
            double C = 6.0 * A * t;
            double D = 3.0 * t * t;

            var x = B * (p1.X - p0.X) + C * (p2.X - p1.X) + D * (p3.X - p2.X);
            var y = B * (p1.Y - p0.Y) + C * (p2.Y - p1.Y) + D * (p3.Y - p2.Y);

            return new SizeF((float)x, (float)y);
        }

        /// <summary>
        /// Roots of the derivative of a 1D cubic Bezier, written as A t² + B t + C. Roots are not
        /// limited to [0,1]; callers filter them.
        /// </summary>
        static int FindZeroes(float t0, float t1, float t2, float t3, out float z0, out float z1)
        {
            z0 = float.NaN;
            z1 = float.NaN;

            // A, B and C come from expanding 3[(1-t)²(t1-t0) + 2(1-t)t(t2-t1) + t²(t3-t2)].
            double A = 3.0 * t3 - 9.0 * t2 + 9.0 * t1 - 3.0 * t0;
            double B = 6.0 * t0 - 12.0 * t1 + 6.0 * t2;
            double C = 3.0 * t1 - 3.0 * t0;

            // With A = 0 the derivative is linear. If B is also 0 it is constant, so there is no
            // isolated root.
            if (A.Equals(0.0))
            {
                if (B.Equals(0.0)) return 0;

                z0 = (float)(-C / B);
                return 1;
            }

            // q < 0 means complex roots and so no extremes on this axis.
            double q = B * B - 4.0 * A * C;  // Q is called the discriminant case.

            if (q < 0.0)
                return 0;

            if (q < 0.0) //Q_is_zero
            {
                z0 = (float)(-B / (2.0 * A));
                return 1;
            }

            var r = Math.Sqrt(q);
            z0 = (float)((-B - r) / (2.0 * A));
            z1 = (float)((-B + r) / (2.0 * A));


            // If Z1 and Z0 are nearly equal then this is an inflection point,
            // and it will be reported by FindInflection() - don't double count
            // it as an extreme
            if (z0.Equals(z1))
            {
                z1 = float.NaN;
                return 1;
            }

            return 2;
        }

        /// <summary>
        /// Inflections are computed on the aligned form, where P0 is at the origin and P3 lies on
        /// the x-axis, so only three transformed points enter the cross-product terms.
        /// </summary>
        static int FindInflections(PointF p0, PointF p1, PointF p2, PointF p3, out float t0, out float t1)
        {
            t0 = float.NaN;
            t1 = float.NaN;

            // p1 to p3 are overwritten with their aligned versions, and p0 is treated as the
            // origin from here on.
            ComputeAlignedForm(p0, p1, p2, p3, out p1, out p2, out p3);


            var A = p2.X * p1.Y;
            var B = p3.X * p1.Y;
            var C = p1.X * p2.Y;
            var D = p3.X * p2.Y;

            var xA = 18.0 * (-3.0 * A + 2.0 * B + 3.0 * C - D);

            // If the quadratic coefficient vanishes, no inflections are reported, even when a
            // linear root exists.
            if (xA.Equals(0.0)) return 0;

            var xB = 18.0 * (3.0 * A - B - 3.0 * C);
            var xC = 18.0 * (C - A);

            var q = xB * xB - 4.0 * xA * xC;

            if (q < 0.0) return 0;
            // Near-zero discriminants are treated as a double root, giving a single inflection.
            if (q < 1e-24)//q_is_zero
            {
                t0 = (float)(-xB / (2.0 * xA));
                return 1;
            }

            q = Math.Sqrt(q);

            t0 = (float)((-xB - q) / (2.0 * xA));
            t1 = (float)((-xB + q) / (2.0 * xA));

            // Only roots strictly inside (0,1) count. Any survivor is moved into t0, so callers
            // can read t0 first.
            var v0 = t0 > 0.0f && t0 < 1.0f;
            var v1 = t1 > 0.0f && t1 < 1.0f;

            if (!v0)
            {
                if (!v1) return 0;

                t0 = t1;
                t1 = float.NaN;

                return 1;
            }

            if (!v1)
            {
                t1 = float.NaN;
                return 1;
            }

            return 2;
        }

        static void ComputeAlignedForm(PointF p0, PointF p1, PointF p2, PointF p3, out PointF a1, out PointF a2, out PointF a3)
        {
            a1 = p1 - p0;
            a2 = p2 - p0;
            a3 = p3 - p0;

            // When P3 is already level with P0, the translated points are returned without
            // rotating.
            if (a3.Y.Equals(0.0f))
                // that's a nice curve you got there .. 
                // .. it'd be a shame if something happened to it.
                return;

            // n runs along P0 to P3 and p is its perpendicular. Projecting onto (n, p) rotates P3
            // onto the +x axis; for example, with a3 = (3,4), n = (0.6,0.8) and a3 becomes (5, 0).
            var n = new SizeF(a3.X, a3.Y).Unitize();
            var p = n.Perpendicular();

            a1 = new PointF(a1.X * n.Width + a1.Y * n.Height, a1.X * p.Width + a1.Y * p.Height);
            a2 = new PointF(a2.X * n.Width + a2.Y * n.Height, a2.X * p.Width + a2.Y * p.Height);
            a3 = new PointF(a3.X * n.Width + a3.Y * n.Height, a3.X * p.Width + a3.Y * p.Height);
        }

        /// <summary>
        /// Maps the curve by the transform that takes P0, P1 and P2 to (0,0), (0,1) and (1,1), and
        /// reports where P3 lands in c.
        /// </summary>
        static bool ComputeCanonicalForm(PointF p0, PointF p1, PointF p2, PointF p3, out PointF c)
        {
            c = PointF.Empty;

            p1 -= p0;
            p2 -= p0;
            p3 -= p0;

            var V = p2 - p1;
            var T = Transform2D.Change((V.X, V.Y), (p1.X, p1.Y));
            if (!T.IsIdentity)
            {
                T = -T;
                // False is returned only when negating T gives identity, meaning no usable frame
                // exists.
                if (T.IsIdentity) return false;  // all controls are equal - perfect line
            }

            T.Apply(p3.X, p3.Y, out var x, out var y);
            c = new PointF((float)x, (float)y);

            return true;
        }

        /// <summary>
        /// The order of the checks matters: singular and closed are tested before the
        /// canonical-form regions, and each region test assumes the earlier ones failed.
        /// </summary>
        static BezierShapeClassification DetermineClassification(PointF p0, PointF p1, PointF p2, PointF p3, float closedTolerance = 0.0001f)
        {
            if (p0.Equals(p1) && p0.Equals(p2) && p0.Equals(p3))
                return BezierShapeClassification.Singular;
            if (p0.Distance(p3) < closedTolerance)
                return BezierShapeClassification.Closed;

            if (!ComputeCanonicalForm(p0, p1, p2, p3, out var cannon)) return BezierShapeClassification.Unknown;

            // simple inflection
            if (cannon.Y > 1.0f) { return BezierShapeClassification.SingleInflection; }

            // beyond the hook
            if (cannon.X > 1.0f) { return BezierShapeClassification.Arch; }


            var cx = cannon.X;
            var cy = cannon.Y;

            // The cusp boundary in canonical space is y = (-x² + 2x + 3) / 4. For x = 1 that gives
            // y = 1.
            var cusp = (-cx * cx + 2.0f * cx + 3.0f) / 4.0f;

            if (Precision.AlmostEqualNumbersBetween(cusp, cy, 10000))
                return BezierShapeClassification.Cusp;
            if (cy > cusp)
                return BezierShapeClassification.DoubleInflection;

            if (cx >= 0f) // 0 ≤ x ≤ 1, (1-x)(3x-1) ≥ 0, sqrt(3(4x-x²)) is warranted
            {
                // Loop-at-end boundary for 0 ≤ x ≤ 1. For x = 1: (√9 - 1) / 2 = 1.
                var xx = ((float)Math.Sqrt(3.0f * (4.0f * cx - cx * cx)) - cx) / 2.0f;
                if (Precision.AlmostEqualNumbersBetween(xx, cy, 10000))
                    return BezierShapeClassification.LoopAtEnd;
                if (cy > xx)
                    return BezierShapeClassification.LoopOnInterior;
                return BezierShapeClassification.Arch;
            }
            else
            {
                // Loop-at-start boundary for x < 0. For x = -1: (-1 - 3) / 3 = -4/3.
                var xx = (-cx * cx + 3.0f * cx) / 3.0f;
                if (Precision.AlmostEqualNumbersBetween(xx, cy, 10000))
                    return BezierShapeClassification.LoopAtStart;
                if (cy > xx)
                    return BezierShapeClassification.LoopOnInterior;
                return BezierShapeClassification.Arch;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets a value indicating whether this Bezier curve is empty.
        /// An empty Bezier curve has all control points coincident.
        /// </summary>
        public bool IsEmpty => !_notEmpty;

        /// <summary>
        /// Gets the start/anchor point of the Bezier curve.
        /// </summary>
        public PointF P0 => bzp;

        /// <summary>
        /// Gets the first control point of the Bezier curve.
        /// </summary>
        public PointF P1 => bzq;

        /// <summary>
        /// Gets the second control point of the Bezier curve.
        /// </summary>
        public PointF P2 => bzr;

        /// <summary>
        /// Gets the end/anchor point of the Bezier curve.
        /// </summary>
        public PointF P3 => bzs;

        /// <summary>
        /// Gets the unitized direction of <see cref="P0">B.P0</see> to <see cref="P1">B.P1</see>.
        /// </summary>
        public SizeF T0 => bzt;

        /// <summary>
        /// Gets the unitized direction of <see cref="P2">B.P2</see> to <see cref="P3">B.P3</see>.
        /// </summary>
        public SizeF T3 => bzu;

        /// <summary>
        /// Gets a value indicating whether the Bezier curve is closed, i.e. whether it's C0 is continuous.
        /// </summary>
        public bool IsClosed => P0.Equals(P3);
        
        /// <summary>
        /// Gets the bounding box of the Bezier curve.
        /// </summary>
        public RectangleF Bounds => bzv;

        /// <summary>
        /// Gets a value indicating whether this Bezier curve represents a valid Bezier curve.
        /// A valid Bezier curve does not contain NaNs or infinite values.
        /// An invalid Bezier curve may also cause undefined behaviour.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A single sum is enough, since any NaN among the terms makes the sum NaN and any
                // infinity makes it infinite or NaN. Large finite values that overflow the sum
                // also count as invalid.
                var t = P0.X + P0.Y + P1.X + P1.Y + P2.X + P2.Y + P3.X + P3.Y;

                if (float.IsNaN(t))
                    return false;

                if (float.IsInfinity(t))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Gets the length of this Bezier curve.
        /// </summary>
        public float Length
        {
            // Length is the 512-chord polyline length, so it is slightly less than the true arc
            // length.
            get { return IsEmpty ? 0.0f : _lutMap.Value.Last(); }
        }

        /// <summary>
        /// Gets the non-dimensioned parameter at the specified distance along the Bezier curve.
        /// </summary>
        /// <param name="length">Arc length along the curve.</param>
        /// <returns>
        /// The non-dimensioned curve parameter t ∈ [0.0f, 1.0f] if the specified length is within the curve's length.
        /// Returns <see cref="float.NaN"/> if the specified values are illegal.
        /// </returns>
        public float ParameterAtLength(float length)
        {
            // Tolerances snap near-zero and near-full lengths to exactly 0 and 1 before the
            // out-of-range checks.
            if (Math.Abs(length) < 0.0001) return 0.0f;
            if (length < 0.0f) return float.NaN;

            if (IsEmpty) return float.NaN;

            var map = _lutMap.Value;
            var max = map.Last();

            if (Math.Abs(length - max) < 0.0001) return 1.0f;
            if (length > max) return float.NaN;

            int i = Array.BinarySearch(map, length);
            
            if (i >= 0)
                return (float)i / _lutSamples;
            
            // BinarySearch returns the complement of the insertion index when there is no exact
            // match. Since 0 < length < max here, j is in 1..512, so k ≥ 0 and map[j] exists.
            var j = ~i; // The index of the element that is larger than the length.
            var k = j - 1;

            var lenK = map[k];
            var span = map[j] - lenK;                  
            // span is positive whenever the lengths strictly increase; repeated sample points give
            // equal entries.
            var fraction = (length - lenK) / span;

            var k2 = (float)k / _lutSamples;
            var j2 = (float)j / _lutSamples;

            // Linear interpolation between table parameters. For a length 40% of the way from
            // map[10] to map[11], the result is 10.4/512.
            return k2 + fraction * (j2 - k2);            
        }

        static float[] GenerateLengthTable(PointF p0, PointF p1, PointF p2, PointF p3)
        {
            // A float-only evaluator; 512 calls per table make the double version not worth its
            // cost here.
            static PointF Eval(float t, PointF p0, PointF p1, PointF p2, PointF p3)
            {
                var m = 1.0f - t;
                var tt = t * t;
                var mm = m * m;
                var mmm = mm * m;
                var ttt = tt * t;

                return new PointF(
                    mmm * p0.X + 3.0f * mm * t * p1.X + 3.0f * m * tt * p2.X + ttt * p3.X,
                    mmm * p0.Y + 3.0f * mm * t * p1.Y + 3.0f * m * tt * p2.Y + ttt * p3.Y
                );
            }

            var table = new float[_lutSamples + 1];

            var len = 0.0f;
            var lastP = p0;
            table[0] = 0.0f;

            for (int i = 1; i <= _lutSamples; ++i)
            {
                var t = (float)i / _lutSamples;
                var tP = Eval(t, p0, p1, p2, p3);
                var dx = tP.X - lastP.X;
                var dy = tP.Y - lastP.Y;
                len += (float)Math.Sqrt(dx * dx + dy * dy);
                table[i] = len;
                lastP = tP;
            }

            return table;
        }

        #endregion
        
        /// <summary>
        /// Evaluates the curve point at the specified non-dimensional curve parameter.
        /// </summary>
        /// <param name="t">Non-dimensional parameter, t ∈ [0.0f, 1.0f].</param>
        /// <returns>
        /// The curve point at the specified parameter, or <see cref="P0"/> if this Bezier <see cref="IsEmpty"/>.
        /// </returns>
        public PointF PointAt(float t)
        {
            return IsEmpty ? P0 : EvaluateBezier(t, P0, P1, P2, P3);
        }

        /// <summary>
        /// Evaluates the curve tangent at the specified non-dimensional curve parameter.
        /// </summary>
        /// <param name="t">Non-dimensional parameter, t ∈ [0.0f, 1.0f].</param>
        /// <returns>
        /// The curve tangent at the specified parameter, or <see cref="SizeF.Empty"/> if this Bezier <see cref="IsEmpty"/>.
        /// </returns>
        public SizeF TangentAt(float t)
        {
            return IsEmpty ? SizeF.Empty : EvaluateTangent(t, P0, P1, P2, P3);
        }

        /// <summary>
        /// Gets a reversed version of this Bezier curve.
        /// </summary>
        public BezierF Reverse() { return IsEmpty ? this : new BezierF(P3, P2, P1, P0); }

        /// <summary>
        /// Gets a translated version of this Bezier curve.
        /// </summary>
        /// <param name="dx">Horizontal translation.</param>
        /// <param name="dy">Vertical translation.</param>
        /// <returns>A translated version of this Bezier curve.</returns>
        public BezierF Translate(float dx, float dy)
        {
            var V = new SizeF(dx, dy);
            return new BezierF(P0 + V, P1 + V, P2 + V, P3 + V);
        }

        #region curve analysis

        /// <summary>
        /// Gets a version of this Bezier curve moved so that P0 lies at the origin and rotated so that P3 lies on the X-axis.
        /// </summary>
        /// <returns>A BezierF instance.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BezierF AlignedForm()
        {
            ComputeAlignedForm(P0, P1, P2, P3, out var a1, out var a2, out var a3);
            return new BezierF(new PointF(0.0f, 0.0f), a1, a2, a3);
        }

        /// <summary>
        /// Gets the canonical form of this Bezier curve, with the first three control points fixed at (0,0), (0,1) and (1,1).
        /// </summary>
        /// <returns>The canonical form of this Bezier curve.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BezierF CanonicalForm()
        {
            if (!BezierF.ComputeCanonicalForm(P0, P1, P2, P3, out var B))
                return default;

            return new BezierF(0.0f, 0.0f, 0.0f, 1.0f, 1.0f, 1.0f, B.X, B.Y);
        }

        /// <summary>
        /// Gets this Bezier curve classification.
        /// </summary>
        public BezierShapeClassification Classification => BezierF.DetermineClassification(P0, P1, P2, P3);

        /// <summary>
        /// Gets the parameters of the curve's extremes along the X and Y axes.
        /// </summary>
        /// <param name="x">Contains the Bezier curve extreme parameters for the X axis, or an empty array if no extreme parameters exist.</param>
        /// <param name="y">Contains the Bezier curve extreme parameters for the Y axis, or an empty array if no extreme parameters exist.</param>
        public void Extremes(out float[] x, out float[] y)
        {
            int qh = FindZeroes(P0.X, P1.X, P2.X, P3.X, out var th0, out var th1);
            x = ParametersToArray(qh, th0, th1);

            int qv = FindZeroes(P0.Y, P1.Y, P2.Y, P3.Y, out var tv0, out var tv1);
            y = ParametersToArray(qv, tv0, tv1);
        }

        public float[] Inflections()
        {
            var q = FindInflections(P0, P1, P2, P3, out var t0, out var t1);
            return ParametersToArray(q, t0, t1);
        }

        static readonly float[] _emptyArray = new float[0];
        static float[] ParametersToArray(int count, float t0, float t1)
        {
            if (count <= 0) return _emptyArray;
            if (count == 1)
            {
                if (float.IsNaN(t0)) { return _emptyArray; }
                
                if (t0 < 0.0f || t0 > 1.0f) { return _emptyArray; }                

                return new float[] { t0 };
            }
            if (count == 2)
            {
                if (float.IsNaN(t0) || t0 < 0.0f || t0 > 1.0f) return ParametersToArray(1, t1, float.NaN);
                if (t1.Equals(t0)) return new float[] { t0 };
                if (float.IsNaN(t1)) return new float[] { t0 };

                if (t1 < 0.0f || t1 > 1.0f) { return new float[] { t0 }; }

                return new float[] { t0, t1 };
            }

            throw new ArgumentException("Count may not exceed 2.");
        }

        #endregion

        #region curve operations

        /// <summary>
        /// Splits the Bezier curve at the specified parameter, yielding two new Bezier curves.
        /// </summary>
        /// <param name="t">Non-dimensional curve parameter, t ∈ [0.0f, 1.0f].</param>
        /// <param name="left">If the specified curve parameter is 0.0, will receive an empty Bezier curve, otherwise the left subsplit of the input curve.</param>
        /// <param name="right">If the specified curve parameter is 1.0, will receive an empty Bezier curve, otherwise the right subsplit of the input curve.</param>
        public void Split(float t, out BezierF left, out BezierF right)
        {
            // Throws for t outside [0,1]; NaN fails both comparisons and passes through.
            if (t < 0.0)
                throw new ArgumentException("T parameter must be larger than or equal to zero.");
            if (t > 1.0)
                throw new ArgumentException("T parameter must be smaller than or equal to one.");

            // At the ends one half would be degenerate, so it is returned as default, which
            // reports IsEmpty.
            if (t.Equals(0.0f))
            {
                left = new BezierF();
                right = this;
                return;
            }
            if (t.Equals(1.0f))
            {
                left = this;
                right = new BezierF();
                return;
            }

            // De Casteljau at t. tPf is the split point and is shared as the end of left and the
            // start of right.
            var u = 1.0f - t;
            var tP1 = u * P0 + t * P1;
            var tP2 = u * P1 + t * P2;
            var tP3 = u * P2 + t * P3;
            var tPu = u * tP1 + t * tP2;
            var tPt = u * tP2 + t * tP3;
            var tPf = u * tPu + t * tPt;

            left = new BezierF(P0, tP1, tPu, tPf);
            right = new BezierF(tPf, tPt, tP3, P3);
        }

        /// <summary>
        /// Extracts a section from this Bezier curve.
        /// </summary>
        /// <param name="t0">Non-dimensional curve parameter to trim below.</param>
        /// <param name="t1">Non-dimensional curve parameter to trim above.</param>
        /// <returns>
        /// A new trimmed Bezier curve, or an empty Bezier curve if <paramref name="t0"/> and <paramref name="t1"/> are equal.
        /// If <paramref name="t1"/> is smaller than <paramref name="t0"/>, they will be swapped.
        /// </returns>
        public BezierF Trim(float t0, float t1)
        {
            // Clamped before comparing, so t0 = -1 and t1 = 0 both become 0 and yield an empty
            // curve.
            t0 = t0.Clip(0.0f, 1.0f);
            t1 = t1.Clip(0.0f, 1.0f);

            PointF m01, m02, m03, m12, m13, m23;
            PointF a0, a1, a2, b0, b1, c0;

            if (t0.Equals(t1))
                return new BezierF();

            if (t0 > t1)
                Maths.Swap(ref t0, ref t1);

            if (t0.Equals(0.0f))
            {
                if (t1.Equals(1.0f))
                    return this;

                Split(t1, out var l, out var _);
                return l;
            }
            else if (t1.Equals(1.0f))
            {
                Split(t0, out var _, out var r);
                return r;
            }

            // The first de Casteljau pass at t0 keeps the right part, with control points m23,
            // m13, m03 and P3.
            var u = 1.0f - t0;
            m01 = u * P0 + t0 * P1;
            m02 = u * P1 + t0 * P2;
            m03 = u * P2 + t0 * P3;
            m12 = u * m01 + t0 * m02;
            m13 = u * m02 + t0 * m03;
            m23 = u * m12 + t0 * m13;

            // t1 is remapped into the parameter space of that right part. For t0 = 0.2 and t1 =
            // 0.6: (0.6 - 0.2) / 0.8 = 0.5.
            t1 = (t1 - t0) / (1.0f - t0);
            u = 1.0f - t1;
            a0 = u * m23 + t1 * m13;
            a1 = u * m13 + t1 * m03;
            a2 = u * m03 + t1 * P3;
            b0 = u * a0 + t1 * a1;
            b1 = u * a1 + t1 * a2;
            c0 = u * b0 + t1 * b1;

            return new BezierF(m23, a0, b0, c0);
        }

        /// <summary>
        /// Computes a non-dimensional curve parameter at a specified distance from the start of the curve.
        /// </summary>
        /// <param name="distance">The straight distance measured from <see cref="P0">the start of the curve</see>.</param>
        /// <returns>
        /// A non-dimensional curve parameter on success -or- the non-dimensional parameter corresponding to <see cref="P3">the end of the curve</see>.
        /// </returns>
        public float DistanceFromStart(float distance)
        {
            // Bisection on the squared straight distance from P0. This assumes that distance grows
            // with t; curves that come back toward P0 can converge to either crossing.
            var min = 0.0f; var max = 1.0f;
            var mid = 0.5f;

            const double tol = 1e-08;
            // Squaring the target once avoids a square root on every iteration.
            distance = Maths.DistanceToQuadrance(distance);

            for (int i = 0; i < 64; ++i)
            {
                var @try = PointAt(mid);
                var quad = P0.QuadranceTo(@try);
                if (Math.Abs(quad - distance) < tol)
                    return mid;

                if (quad < distance)
                    min = mid;
                else max = mid;

                // 64 halvings exhaust float precision, so the loop always ends. If no match is
                // found, it returns the last midpoint, which sits near 1 for targets beyond reach.
                mid = 0.5f * min + 0.5f * max;
            }

            return mid;
        }


        #endregion
        #region point operations

        /// <summary>
        /// Closest parameter to point, found by repeatedly refining an 8-segment polyline around
        /// the best segment.
        /// </summary>
        public float Project(PointF point)
        {
            const double tol = 1e-08;

            if (IsEmpty) return 0.0f;

            var q = point.Distance(P0);
            
            // A point on P0 projects to 0 without sampling.
            if (q < 1e-24)
                return 0.0f;

            var chain = new SegmentChain(P0, P1, P2, P3, 0.0f, 1.0f, 8);

            // The bound is enforced by the cycle >= 10 exit, so the loop runs at most 10 passes.
            for (int cycle = 1; cycle > 0; ++cycle)
            {
                var d = chain.DistanceTo(point, out var index, out var _, out var t1);
                
                var diff = Math.Abs(q - d);

                // Stops once the distance no longer changes between passes.
                if (diff < tol)
                    return t1;

                // Not the same - but it may be we didn't go deep enough to discover the
                // true closest point at the current resolution, so we have to evaluate the
                // parameter and distance one more time

                q = Math.Min(q, d);

                if (chain.Max - chain.Min < 1e-06) 
                    return t1;

                if (cycle >= 10) return t1;

                // Refinement covers the neighbours on both sides, so a minimum near a segment
                // boundary is not lost. Subdivide clamps the indices into range.
                chain = chain.Subdivide(index - 1, index + 1, chain.Count); // we have a distance -> keep it
            }

            throw new InvalidOperationException("BezierF.Project reached an invalid line.");
        }
        public float Distance(PointF point)
        {
            var t = Project(point);
            var pc = PointAt(t);
            var d = pc.Distance(point);

            return d;
        }
        #endregion

        #region segment

        /// <summary>
        /// Samples a parameter range [t0,t1] into count segments, with count + 1 points stored with
        /// their parameters.
        /// </summary>
        private sealed class SegmentChain
        {
            // Initial evaluation bounds
            private readonly PointF _p0;
            private readonly PointF _p1;
            private readonly PointF _p2;
            private readonly PointF _p3;

            // Samples over the segment
            private readonly float[] _parameters;
            private readonly PointF[] _samples;

            public SegmentChain(PointF p0, PointF p1, PointF p2, PointF p3, float t0, float t1, int count)
                : this(p0, p1, p2, p3, t0, t1, count,
                    EvaluateBezier(t0, p0, p1, p2, p3),
                    EvaluateBezier(t1, p0, p1, p2, p3))
            { }

            private SegmentChain(PointF p0, PointF p1, PointF p2, PointF p3, float t0, float t1, int count, PointF s0, PointF s1)
            {
                _p0 = p0;
                _p1 = p1;
                _p2 = p2;
                _p3 = p3;

                Count = count;

                // ArrayTo is assumed to return count + 1 values, because _samples[count] is
                // written at the end.
                _parameters = FloatingPointExtensionMethods.ArrayTo(t0, t1, count);

                _samples = new PointF[_parameters.Length];
                // The end samples are passed in so subdivisions reuse already evaluated points
                // exactly.
                _samples[0] = s0;
                _samples[count] = s1;

                for (int i = 1; i < count; i++)
                {
                    _samples[i] = EvaluateBezier(_parameters[i], p0, p1, p2, p3);
                }
            }
            public int Count { get; }
            public float Min => _parameters[0];
            public float Max => _parameters.Last();
            public LineF Segment(int index) => new LineF(_samples[index], _samples[index + 1]);
            public (float t0, float t1) Domain(int index) => (_parameters[index], _parameters[index + 1]);
            public SegmentChain Subdivide(int index, int count) => Subdivide(index, index, count);
            /// <summary>
            /// Covers segments index0 through index1 inclusive, resampled at count segments.
            /// </summary>
            public SegmentChain Subdivide(int index0, int index1, int count)
            {
                index0 = Math.Max(index0, 0);
                index1 = Math.Min(index1, Count - 1);

                var t0 = _parameters[index0];
                var t1 = _parameters[index1 + 1];

                var s0 = _samples[index0];
                var s1 = _samples[index1 + 1];

                return new SegmentChain(_p0, _p1, _p2, _p3, t0, t1, count, s0, s1);
            }
            public float DistanceTo(PointF point, out int segmentIndex, out float segmentParameter, out float bezierParameter)
            {
                segmentIndex = -1;
                segmentParameter = 0.0f;

                var q = float.MaxValue;
                for (int i = 0; i < _samples.Length - 1; ++i)
                {
                    var segment = new LineF(_samples[i], _samples[i + 1]);
                    var segmentT = segment.ClosestParameter(point, true);
                    var segmentP = segment.PointAt(segmentT);

                    var pq = point.QuadranceTo(segmentP);
                    if (pq < q)
                    {
                        q = pq;
                        segmentIndex = i;
                        segmentParameter = segmentT;
                    }
                }
                if (q.Equals(float.MaxValue)) throw new InvalidOperationException("Algorithmic design error in SegmentChain.DistanceTo().");

                // Assumes evenly spaced parameters: the segment index plus the local t, divided by
                // Count, is rescaled into [Min, Max].
                bezierParameter = (segmentIndex + segmentParameter) / Count;
                bezierParameter = Min + bezierParameter * (Max - Min);

                return Maths.QuadranceToDistance(q);
            }
            public void InsertDebugGeometry(RhinoDoc doc)
            {
                var pl = new Polyline(Count + 1);
                for (int i = 0; i < _samples.Length; ++i)
                    pl.Add(_samples[i].X, _samples[i].Y, 0.0);

                doc.Objects.AddPolyline(pl);
            }
        }

        private sealed class SegmentNode
        {
            private readonly PointF _start;
            private readonly SegmentNode _node0;
            private readonly SegmentNode _node1;

            /// <summary>
            /// Recursive refinement: if any of three samples at 30%, 50% and 70% strays more than
            /// tolerance from the chord, the node splits at the midpoint.
            /// </summary>
            public SegmentNode(PointF p0, PointF p1, PointF p2, PointF p3, PointF point0, PointF point1, float t0, float t1, float tolerance)
            {
                _start = point0;

                var tl = 0.7f * t0 + 0.3f * t1;
                var tm = 0.5f * t0 + 0.5f * t1;
                var th = 0.3f * t0 + 0.7f * t1;

                var s0 = EvaluateBezier(tl, p0, p1, p2, p3);
                var s1 = EvaluateBezier(tm, p0, p1, p2, p3);
                var s2 = EvaluateBezier(th, p0, p1, p2, p3);

                var segment = new LineF(_start, point1);

                var d0 = segment.ClosestPoint(s0, true).Distance(s0);
                var d1 = segment.ClosestPoint(s1, true).Distance(s1);
                var d2 = segment.ClosestPoint(s2, true).Distance(s2);

                if (Maths.Max(d0, d1, d2) > tolerance)
                {
                    _node0 = new SegmentNode(p0, p1, p2, p3, _start, s1, t0, tm, tolerance);
                    _node1 = new SegmentNode(p0, p1, p2, p3, s1, point1, tm, t1, tolerance);
                }
            }

            public void AppendToPoints(List<PointF> points)
            {
                if (_node0 != null)
                {
                    _node0.AppendToPoints(points);
                    _node1.AppendToPoints(points);
                }
                else
                {
                    // Leaves add only their start point, so the chain never contains duplicates;
                    // the final end point is added by the caller.
                    points.Add(_start);
                }
            }
        }

        #endregion

        #region polyline

        /// <summary>
        /// Returns a polyline approximation of the Bezier curve with <paramref name="maxError"/> as maximum tolerance for this approximation.
        /// </summary>
        /// <param name="maxError">Maximum distance from any point along the polyline from a compatible point in parameter space of the bezier curve.</param>
        public PointF[] ToPolyline(float maxError)
        {
            if (maxError <= 1e-12f) throw new ArgumentException("Maximum error must be a significantly positive value, larger than 1e-12.");

            // Seeding with extremes and inflections keeps each starting span monotone and free of
            // inflections, so the three-sample test is less likely to miss a bulge.
            var parameters = new List<float>(6) { 0.0f, 1.0f };
            Extremes(out var x, out var y);
            parameters.AddRange(x);
            parameters.AddRange(y);
            parameters.AddRange(Inflections());
            parameters.Sort();

            for (int i = parameters.Count - 1; i >= 0; --i)
            {
                // Removals run backwards so the indices still to be checked do not shift.
                if (parameters[i] < 0.0f || parameters[i] > 1.0f)
                    parameters.RemoveAt(i);
            }
            // The list is sorted, so duplicates are adjacent and only neighbours need comparing.
            for (int i = parameters.Count - 2; i >= 0; --i)
            {
                if (parameters[i].Equals(parameters[i + 1]))
                    parameters.RemoveAt(i);
            }

            var points = new PointF[parameters.Count];
            for (int i = 0; i < parameters.Count; ++i)
                points[i] = PointAt(parameters[i]);

            var nodes = new SegmentNode[parameters.Count - 1];
            for (int i = 0; i < nodes.Length; ++i)
                nodes[i] = new SegmentNode(P0, P1, P2, P3, points[i], points[i + 1], parameters[i], parameters[i + 1], maxError);

            var pointList = new List<PointF>(100);
            for (int i = 0; i < nodes.Length; ++i)
                nodes[i].AppendToPoints(pointList);

            // Closes the chain, since leaves never emit their end point.
            pointList.Add(P3);

            return pointList.ToArray();
        }


        #endregion
    }
}
