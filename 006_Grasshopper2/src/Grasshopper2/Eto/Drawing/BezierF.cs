using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Raycasting;
using MathNet.Numerics;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Represents a 2-dimensional cubic bézier curve in float precision.
/// </summary>
public readonly struct BezierF
{
    #region fields

    readonly bool _notEmpty; // Since struct default is zero, this is a _NOT_ empty bool.

    readonly global::Eto.Drawing.PointF _p0, _p1, _p2, _p3; // control points, always exist for valid beziers.
    readonly global::Eto.Drawing.SizeF _t0, _t3; // unit tangent vector of start-point and of end-point.
    readonly global::Eto.Drawing.RectangleF _bounds; // bounding box.

    // This is the number of distinct segments used to calibrate :Length-arcs.
    // Such a lookup table maps segment-distances to bézier-parameters.
    const int _lutSamples = 512;
    readonly Lazy<float[]> _lutMap; // operationally, only computed when needed for length calibration.

    #endregion

    #region constructors

    /// <summary>
    /// Constructs a new <see cref="BezierF"/> instance using a set of control points.
    /// </summary>
    /// <param name="p0">Start point for curve.</param>
    /// <param name="p1">Control point for start.</param>
    /// <param name="p2">Control point for end.</param>
    /// <param name="p3">End point for curve.</param>
    public BezierF(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3)
    {
        _p0 = p0;
        _p1 = p1;
        _p2 = p2;
        _p3 = p3;

        // Only an exact match of all four points counts as empty. Nearly coincident points still
        // get tangents and bounds.
        var isEmptyBezier = p0.Equals(p1) && p0.Equals(p2) && p0.Equals(p3);
        _notEmpty = !isEmptyBezier;

        if (isEmptyBezier)
        {
            _t0 = global::Eto.Drawing.SizeF.Empty;
            _t3 = global::Eto.Drawing.SizeF.Empty;
            _bounds = new global::Eto.Drawing.RectangleF(p0, global::Eto.Drawing.SizeF.Empty);
        }
        else {
            _t0 = p0.SizeTo(p1).Unitize();
            _t3 = p2.SizeTo(p3).Unitize();
            _bounds = ComputeBoundingBox(p0, p1, p2, p3);
        }

        // The lambda captures the four points rather than the struct, because a struct constructor
        // cannot capture this. Every copy of this value shares the same Lazy, so the table is
        // built at most once for all of them.
        _lutMap = new Lazy<float[]>(() => GenerateLengthTable(p0, p1, p2, p3));
    }

    /// <summary>
    /// Constructs a new <see cref="BezierF"/> instance using a set of 3 points.
    /// </summary>
    /// <param name="p0">Start point for curve.</param>
    /// <param name="p1">Quadratic control point.</param>
    /// <param name="p2">End point for curve.</param>
    public BezierF(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2)
    : this(p0, new global::Eto.Drawing.PointF((p0.X + 2.0f * p1.X) / 3.0f, (p0.Y + 2.0f * p1.Y) / 3.0f),
        new global::Eto.Drawing.PointF((2.0f * p1.X + p2.X) / 3.0f, (2.0f * p1.Y + p2.Y) / 3.0f), p2) { }

    /// <summary>
    /// Constructs a new <see cref="BezierF"/> instance using a set of control point coordinates.
    /// </summary>
    /// <param name="x0">P0.X</param>
    /// <param name="y0">P0.Y</param>
    /// <param name="x1">P1.X</param>
    /// <param name="y1">P1.Y</param>
    /// <param name="x2">P2.X</param>
    /// <param name="y2">P2.Y</param>
    /// <param name="x3">P3.X</param>
    /// <param name="y3">P3.Y</param>
    public BezierF(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
    : this(new global::Eto.Drawing.PointF(x0, y0), new global::Eto.Drawing.PointF(x1, y1), new global::Eto.Drawing.PointF(x2, y2), new global::Eto.Drawing.PointF(x3, y3)) { }

    #endregion

    #region helpers

    static global::Eto.Drawing.RectangleF ComputeBoundingBox(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3)
    {
        // Evaluate X.

        float xMin, xMax;
        // The end points are always on the curve, so they seed the box. Interior derivative roots
        // can then only widen it.
        if (p0.X < p3.X)
        {
            xMin = p0.X;
            xMax = p3.X;
        }
        else {
            xMax = p0.X;
            xMin = p3.X;
        }

        float yMin, yMax;
        if (p0.Y < p3.Y)
        {
            yMin= p0.Y;
            yMax = p3.Y;
        }
        else
        {
            yMax = p0.Y;
            yMin = p3.Y;
        }


        // Find roots of derivative. any derivative root inside the domain is a potential extreme.
        float tx0, tx1;
        var xz = FindZeroes(p0.X, p1.X, p2.X, p3.X, out tx0, out tx1);
        float ty0, ty1;
        var yz = FindZeroes(p0.Y, p1.Y, p2.Y, p3.Y, out ty0, out ty1);

        // X-Min, X-Max
        if (xz > 0 && tx0 > 0.0f && tx0 < 1.0f)
        {
            var pt = EvaluateBezier(tx0, p0, p1, p2, p3);

            // A single parameter cannot lower the minimum and raise the maximum at once, so
            // else-if is enough.
            if (pt.X < xMin) xMin = pt.X;
            else if (pt.X > xMax) xMax = pt.X;
        }
        if (xz > 1 && tx1 > 0.0f && tx1 < 1.0f)
        {
            var pt = EvaluateBezier(tx1, p0, p1, p2, p3);

            if (pt.X < xMin) xMin = pt.X;
            else if (pt.X > xMax) xMax = pt.X;
        }

        // Y-Min, Y-Max
        if (yz > 0 && ty0 > 0.0f && ty0 < 1.0f)
        {
            var pt = EvaluateBezier(ty0, p0, p1, p2, p3);

            if (pt.Y < yMin) yMin = pt.Y;
            else if (pt.Y > yMax) yMax = pt.Y;
        }
        if (yz > 1 && ty1 > 0.0f && ty1 < 1.0f)
        {
            var pt = EvaluateBezier(ty1, p0, p1, p2, p3);

            if (pt.Y < yMin) yMin = pt.Y;
            else if (pt.Y > yMax) yMax = pt.Y;
        }

        return global::Eto.Drawing.RectangleF.FromSides(xMin, yMin, xMax, yMax);
    }

    static global::Eto.Drawing.PointF EvaluateBezier(float t, global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3)
    {
        // Exact ends return the stored points, so no rounding drift reaches P0 or P3.
        if (t.Equals(0.0f)) return p0;
        if (t.Equals(1.0f)) return p3;

        // Evaluation is done in double and rounded to float once at the end.
        var a = 1.0 - t;
        var b = 3.0 * a * a * t;
        var c = 3.0 * a * t * t;
        var aaa = a * a * a;
        var ttt = (double)t * t * t;

        var x = aaa * p0.X + b * p1.X + c * p2.X + ttt * p3.X;
        var y = aaa * p0.Y + b * p1.Y + c * p2.Y + ttt * p3.Y;

        return new global::Eto.Drawing.PointF((float)x, (float)y);
    }
    static global::Eto.Drawing.SizeF EvaluateTangent(float t, global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3)
    {
        if (t.Equals(0.0f))
            return 3.0f * p0.SizeTo(p1);
        
        if (t.Equals(1.0f))
            return 3.0f * p2.SizeTo(p3);

        var a = 1.0f - t;
        var aa = 3.0d * a * a;
        var ab = 6.0d * a * t;
        var tt = 3.0d * t * t;

        var x = aa * (p1.X - p0.X) + ab * (p2.X - p1.X) + tt * (p3.X - p2.X);
        var y = aa * (p1.Y - p0.Y) + ab * (p2.Y - p1.Y) + tt * (p3.Y - p2.Y);

        return new global::Eto.Drawing.SizeF((float)x, (float)y);
    }

    static int FindZeroes(float t0, float t1, float t2, float t3, out float z0, out float z1)
    {
        z0 = float.NaN;
        z1 = float.NaN;

        // Compute roots from a derivative that is a quadratic.
        var a = +3.0d * t3 - 9.0d * t2 + 9.0d * t1 - 3.0d * t0;
        var b = 6.0d * t0 - 12.0d * t1 + 6.0d * t2;
        var c = 3.0d * t1 - 3.0d * t0;

        // When a is zero the derivative is linear and has at most one root. When b is also zero
        // the derivative is constant and has none.
        if (a.Equals(0.0))
        {
            if (b.Equals(0.0))
            {
                return 0;
            }
            z0 = (float)(-c / b);

            return 1;
        }
        var d = b * b - 4.0d * a * c;

        // Returned roots are not limited to [0, 1]; callers filter them.
        if (d < 0.0d)
        {
            return 0;
        }

        var sqrt = Math.Sqrt(d);
        z0 = (float)((-b - sqrt) / (2.0d * a));
        z1 = (float)((-b + sqrt) / (2.0d * a));

        // A double root is reported once.
        if (z0.Equals(z1))
        {
            z1 = float.NaN;
            return 1;
        }

        return 2;
    }

    static int FindInflections(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3, out float t0, out float t1)
    {
        t0 = float.NaN;
        t1 = float.NaN;

        // This overwrites p1..p3 with the aligned copies, in which p0 sits at the origin and p3
        // lies on the positive X axis. The coefficients below rely on p0 being zero there.
        ComputeAlignedForm(p0, p1, p2, p3, out p1, out p2, out p3);

        var xy100 = p2.X * p1.Y;
        var xy110 = p3.X * p1.Y;
        var xy010 = p1.X * p2.Y;
        var xy011 = p3.X * p2.Y;

        var a = 18.0 * (-3.0 * xy100 + 2.0 * xy110 + 3.0 * xy010 - xy011);

        if (a.Equals(0.0))
        {
            return 0;
        }

        var b = 18.0 * (3.0 * xy100 - xy110 - 3.0 * xy010);
        var c = 18.0 * (xy010 - xy100);


        var d = b * b - 4.0 * a * c;
        if (d < 0.0)
        {
            return 0;
        }
        // A discriminant below 1e-24 is treated as a double root, and that root is returned
        // without the range test below.
        if (d < 1.0E-24)
        {
            t0 = (float)(-b / (2.0 * a));
            
            return 1;
        }

        d = Math.Sqrt(d);
        t0 = (float)((-b - d) / (2.0 * a));
        t1 = (float)((-b + d) / (2.0 * a));

        // Only roots strictly inside (0, 1) are kept. A surviving second root moves into the first
        // slot so that t0 is always filled first.
        if (t0 <= 0f || t0 >= 1f)
        {
            if (t1 <= 0f || t1 >= 1f)
            {
                return 0;
            }
            t0 = t1;
            t1 = float.NaN;

            return 1;
        }
        if (t1 <= 0f || t1 >= 1f)
        {
            t1 = float.NaN;

            return 1;
        }

        return 2;
    }

    static void ComputeAlignedForm(
        global::Eto.Drawing.PointF p0,
        global::Eto.Drawing.PointF p1,
        global::Eto.Drawing.PointF p2,
        global::Eto.Drawing.PointF p3,
        out global::Eto.Drawing.PointF a1,
        out global::Eto.Drawing.PointF a2,
        out global::Eto.Drawing.PointF a3)
    {
        a1 = p1 - p0;
        a2 = p2 - p0;
        a3 = p3 - p0;

        // When p3 is already level with p0 only the translation is applied, with no rotation.
        if (a3.Y.Equals(0.0f))
        {
            return;
        }

        var unit = new global::Eto.Drawing.SizeF(a3.X, a3.Y).Unitize();
        var per = unit.Perpendicular();

        // Each point is projected onto the chord direction for X and onto its perpendicular for Y.
        a1 = new global::Eto.Drawing.PointF(a1.X * unit.Width + a1.Y * unit.Height, a1.X * per.Width + a1.Y * per.Height);
        a2 = new global::Eto.Drawing.PointF(a2.X * unit.Width + a2.Y * unit.Height, a2.X * per.Width + a2.Y * per.Height);
        a3 = new global::Eto.Drawing.PointF(a3.X * unit.Width + a3.Y * unit.Height, a3.X * per.Width + a3.Y * per.Height);
    }
    static bool ComputeCanonicalForm(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3, out global::Eto.Drawing.PointF c)
    {
        // On failure c stays Empty, and callers must not use it.
        c = global::Eto.Drawing.PointF.Empty;

        p1 -= p0;
        p2 -= p0;
        p3 -= p0;

        var P0P1 = p2 - p1;

        var xf = Transform2D.Change(((double)P0P1.X, (double)P0P1.Y), ((double)p1.X, (double)p1.Y));

        if (!xf.IsIdentity)
        {
            xf = -xf;
            if (xf.IsIdentity)
                return false;
        }

        xf.Apply(p3.X, p3.Y, out var x, out var y);
        c = new global::Eto.Drawing.PointF((float)x, (float)y);

        return true;
    }

    static BezierShapeClassification DetermineClassification(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3, float closedTolerance = 1e-4f)
    {
        if (p0.Equals(p1) && p0.Equals(p2) && p0.Equals(p3))
            return BezierShapeClassification.Singular;

        // The closed test uses a 1e-4 distance tolerance, unlike IsClosed, which requires exact
        // equality.
        if (p0.Distance(p3) < closedTolerance)
            return BezierShapeClassification.Closed;

        if (!ComputeCanonicalForm(p0, p1, p2, p3, out var bezierP3))
            return BezierShapeClassification.Unknown;

        // Classification works in the canonical plane, where the first three controls are fixed.
        // The shape then depends only on where the fourth point lands relative to these boundary
        // curves.
        if (bezierP3.Y > 1.0)
            return BezierShapeClassification.SingleInflection;

        if (bezierP3.X > 1.0)
            return BezierShapeClassification.Arch;

        var x = bezierP3.X;
        var y = bezierP3.Y;
        var cy = (-x * x + 2.0f * x + 3.0f) / 4.0f;

        // The cusp curve is compared with a tolerance in representable steps, so points near the
        // boundary classify as Cusp and not as a neighbour.
        if (cy.AlmostEqualNumbersBetween(y, 10000)) return BezierShapeClassification.Cusp;
        if (y > cy) return BezierShapeClassification.DoubleInflection;

        float pt;
        if (x >= 0.0)
        {
            pt = ((float)Math.Sqrt(3.0f * (4.0f * x - x * x)) - x) / 2.0f;

            if (y.AlmostEqualNumbersBetween(pt, 10000)) return BezierShapeClassification.LoopAtEnd;
            if (y > pt) return BezierShapeClassification.LoopOnInterior;
            return BezierShapeClassification.Arch;
        }

        // For negative x the loop boundary is a different parabola from the one used for x ≥ 0.
        pt = (-x * x + 3.0f * x) / 3.0f;

        if (y.AlmostEqualNumbersBetween(pt, 10000)) return BezierShapeClassification.LoopAtStart;
        if (y > pt) return BezierShapeClassification.LoopOnInterior;

        return BezierShapeClassification.Arch;
    }

    #endregion

    #region members

    /// <summary>
    /// Gets a value indicating whether all control points of this <see cref="BezierF"/> coincide.
    /// </summary>
    public bool IsEmpty => !_notEmpty;
    /// <summary>
    /// Gets the start point of this <see cref="BezierF"/> curve.
    /// </summary>
    public global::Eto.Drawing.PointF P0 => _p0;
    /// <summary>
    /// Gets the first control point of this <see cref="BezierF"/> curve.
    /// </summary>
    public global::Eto.Drawing.PointF P1 => _p1;
    /// <summary>
    /// Gets the value of the second control vertex for this <see cref="BezierF"/> curve.
    /// </summary>
    public global::Eto.Drawing.PointF P2 => _p2;
    /// <summary>
    /// Gets the end point of this <see cref="BezierF"/> curve.
    /// </summary>
    public global::Eto.Drawing.PointF P3 => _p3;
    /// <summary>
    /// Unitized Tangent Vector of First Point
    /// </summary>
    public global::Eto.Drawing.SizeF T0 => _t0;
    /// <summary>
    /// Unitized Tangent Vector of Last Point
    /// </summary>
    public global::Eto.Drawing.SizeF T3 => _t3;

    /// <summary>
    /// Gets a value indicating whether the bézier's start and end points are coincident.
    /// </summary>
    public bool IsClosed => P0.Equals(P3);

    public global::Eto.Drawing.RectangleF Bounds => _bounds;

    /// <summary>
    /// Gets a value indicating whether all points in this <see cref="BezierF"/> are valid (not NaN and not infinite).
    /// </summary>
    public bool IsValid
    {
        get
        {
            // NaN and infinity carry through a sum, so one test covers all eight values. Finite
            // coordinates large enough to overflow the float sum are also reported as invalid.
            var x = P0.X + P0.Y + P1.X + P1.Y + P2.X + P2.Y + P3.X + P3.Y;

            if (float.IsNaN(x)) return false;
            if (float.IsInfinity(x)) return false;
            return true;
        }
    }

    /// <summary>
    /// A default instance has no table, so the IsEmpty guard is what keeps Length from touching a
    /// null Lazy.
    /// </summary>
    public float Length => IsEmpty ? 0.0f : _lutMap.Value.Last();

    public float ParameterAtLength(float length)
    {
        // Lengths within 1e-4 of either end snap to exactly 0 or 1. Any other length outside [0,
        // Length] yields NaN rather than a clamped value.
        if (Math.Abs(length) < 1e-4) return 0.0f;
        if (length < 0.0f) return float.NaN;
        if (IsEmpty) return float.NaN;
            
        var lut = _lutMap.Value;

        var len = lut.Last();
        if (Math.Abs(length - len) < 1e-4) return 1.0f;
        if (length > len) return float.NaN;

        var idx0 = Array.BinarySearch(lut, length);
        // On an exact hit, the index maps linearly to a parameter. For example, index 256 gives
        // 256 / 512 = 0.5.
        if (idx0 >= 0) return (float)idx0 / _lutSamples;

        // BinarySearch returns the complement of the first larger entry. Because values at or
        // above the last entry were handled earlier, idx1 lies in 1..512, so idx00 is never
        // negative.
        var idx1 = ~idx0;
        var idx00 = idx1 - 1;

        var rmp0 = lut[idx00];
        var rmp1 = lut[idx1];

        // This interpolates linearly between the two samples that bracket the length. For example,
        // lut[10] = 2.0, lut[11] = 2.2 and length 2.1 give ilt = 0.5, so t = 10.5 / 512.
        var ilt = (length - rmp0) / (rmp1 - rmp0);
        var ipt0 = (float)idx00 / _lutSamples;
        var ipt1 = (float)idx1 / _lutSamples;

        return ipt0 + ilt * (ipt1 - ipt0);
    }

    static float[] GenerateLengthTable(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3)
    {
        global::Eto.Drawing.PointF Eval(float t)
        {
            // Copied from eval:
            var s = 1 - t;
            var tt = t * t;
            var ss = s * s;
            var aaa = ss * s;
            var ttt = tt * t;

            return new global::Eto.Drawing.PointF(
                aaa * p0.X + 3 * ss * t * p1.X + 3 * s * tt * p2.X + ttt * p3.X,
                aaa * p0.Y + 3 * ss * t * p1.Y + 3 * s * tt * p2.Y + ttt * p3.Y
                );
        }

        // The table has _lutSamples + 1 entries. Entry i is the summed chord length up to t = i /
        // 512, so the last entry is the approximate arc length. Chord lengths are never negative,
        // so the entries never decrease, and that is what allows the binary search in
        // ParameterAtLength.
        var lut = new float[_lutSamples + 1];
        float len = 0.0f;

        var pre = p0;
        lut[0] = 0.0f;

        for (var i = 1; i <= _lutSamples; ++i)
        {
            // The table uses the float-only evaluator, not EvaluateBezier, so its values can
            // differ slightly from PointAt in the last bits.
            var mid = Eval(i / (float)_lutSamples);
            var dx = mid.X - pre.X;
            var dy = mid.Y - pre.Y;
            len += (float)Math.Sqrt(dx * dx + dy * dy);
            lut[i] = len;

            pre = mid;
        }

        return lut;
    }

    /// <summary>
    /// Evaluates the Bernstein polynomial at the given location.
    /// This is t^3*P3 + 3 (1-t)t^2*P2 + 3 (1-t)^2 tP1 + (1-t)^3 * P0
    /// </summary>
    /// <param name="t">The location parameterized from 0 to 1</param>
    /// <returns>The point on the curve evaluated at x(t)</returns>
    public global::Eto.Drawing.PointF PointAt(float t)
    {
        if (IsEmpty) return P0;
        return EvaluateBezier(t, P0, P1, P2, P3);
    }

    public global::Eto.Drawing.SizeF TangentAt(float t)
    {
        if (IsEmpty)
            return global::Eto.Drawing.SizeF.Empty;
        return EvaluateTangent(t, P0, P1, P2, P3);
    }


    public BezierF Reverse()
    {
        // An empty curve is returned as is, so a default instance stays default.
        if (IsEmpty) return this;
        return new BezierF(P3, P2, P1, P0);
    }

    public BezierF Translate(float dx, float dy)
    {
        var vector = new global::Eto.Drawing.SizeF(dx, dy);
        return new BezierF(P0 + vector, P1 + vector, P2 + vector, P3 + vector);
    }

    /// <summary>Aligns a segment so its last control is on the X-axis.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public BezierF AlignedForm()
    {
        ComputeAlignedForm(P0, P1, P2, P3, out var a1, out var a2, out var a3);
        return new BezierF(new global::Eto.Drawing.PointF(0.0f, 0.0f), a1, a2, a3);
    }

    /// <summary>Moves a segment to the canonical position: P0=(0,0), P1=(0,1), P2=(1,1)</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public BezierF CanonicalForm()
    {
        // When the transform cannot be built, the result is the default, empty curve.
        if (!ComputeCanonicalForm(P0, P1, P2, P3, out var p3))
            return default;
        return new BezierF(
            x0: 0.0f,
            y0: 0.0f,
            x1: 0.0f,
            y1: 1.0f,
            x2: 1.0f,
            y2: 1.0f,
            x3: p3.X,
            y3: p3.Y);
    }

    public BezierShapeClassification Classification => DetermineClassification(P0, P1, P2, P3);

    public void Extremes(out float[] x, out float[] y)
    {
        var countX = FindZeroes(P0.X, P1.X, P2.X, P3.X, out var t0, out var t1);
        x = ParametersToArray(countX, t0, t1);

        var countY = FindZeroes(P0.Y, P1.Y, P2.Y, P3.Y, out var u0, out var u1);
        y = ParametersToArray(countY, u0, u1);
    }

    public float[] Inflections()
    {
        var count = FindInflections(P0, P1, P2, P3, out var t0, out var t1);

        return ParametersToArray(count, t0, t1);
    }

    static readonly float[] _emptyArray = new float[0];

    /// <summary>
    /// Callers pass raw root counts. NaN and out-of-range values are filtered here, and the shared
    /// empty array must not be written to.
    /// </summary>
    static float[] ParametersToArray(int count, float t0, float t1)
    {
        if (count <= 0)
            return _emptyArray;

        if (count == 1)
        {
            if (float.IsNaN(t0))
                return _emptyArray;

            if (t0 < 0.0f || t0 > 1.0f)
                return _emptyArray;
                
            return new[] { t0 };
        }
            
        if (count == 2)
        {
            // An out-of-range or NaN t0 is dropped, leaving t1 to be checked as a single root.
            if (float.IsNaN(t0) || t0 < 0.0f || t0 > 1.0f)
                return ParametersToArray(1, t1, float.NaN);

            if (t1.Equals(t0))
                return new[] { t0 };

            if (float.IsNaN(t1))
                return new[] { t0 };

            if (t1 < 0.0f || t1 > 1.0f)
                return new[] { t0 };
                
            return new[] { t0, t1 };
        }

        throw new ArgumentException("Count may not exceed 2.");
    }

    /// <summary>
    ///  Splits the segment of the curve at a specified location x(t).
    /// </summary>
    /// <param name="left">Reference to the variable that will hold the coordinates of the
    /// left polynomial</param>
    /// <param name="right">Reference to the variable that will hold the coordinates of the right
    /// polynomial.</param>
    /// <param name="t">The location parameterized from 0 to 1</param>
    public void Split(float t, out BezierF left, out BezierF right)
    {
        // Unlike Trim, Split does not clamp and throws when t is outside [0, 1].
        if (t < 0.0f) throw new ArgumentException("T parameter must be larger than or equal to zero.");
        if (t > 1.0f) throw new ArgumentException("T parameter must be smaller than or equal to one.");

        // A split at an end gives a default, empty piece on that side rather than a degenerate
        // copy.
        if (t.Equals(0.0f))
        {
            left = default; // empty bezier is equivalent to a zero point.
            right = this;

            return;
        }
        if (t.Equals(1.0f))
        {
            left = this;
            right = default;

            return;
        }
            
        var mt = 1.0f - t;

        // This is de Casteljau's construction. f is the point at t, and the intermediate points
        // become the inner controls of both halves.
        var a = mt * P0 + t * P1;
        var b = mt * P1 + t * P2;
        var c = mt * P2 + t * P3;
        var d = mt * a + t * b;
        var e = mt * b + t * c;
        var f = mt * d + t * e;

        left = new BezierF(P0, a, d, f);
        right = new BezierF(f, e, c, P3);
    }

    public BezierF Trim(float t0, float t1)
    {
        t0 = t0.Clip(0.0f, 1.0f);
        t1 = t1.Clip(0.0f, 1.0f);

        // Equal parameters are checked after clamping, so inputs such as -1 and -2 also give an
        // empty curve.
        if (t0.Equals(t1)) return default; // empty bezier is equivalent to a zero point.
        // The order of the parameters does not matter.
        if (t0 > t1) Maths.Swap(ref t0, ref t1);

        if (t0.Equals(0.0f))
        {
            if (t1.Equals(1.0f)) return this;
            Split(t1, out var result, out var _);

            return result;
        }
        if (t1.Equals(1.0f))
        {
            Split(t0, out var _, out var result);

            return result;
        }

        // The first de Casteljau pass at t0 keeps the right part, with controls section, e, c and
        // P3.
        var mt = 1.0f - t0;

        var a = mt * P0 + t0 * P1;
        var b = mt * P1 + t0 * P2;
        var c = mt * P2 + t0 * P3;
        var d = mt * a + t0 * b;
        var e = mt * b + t0 * c;

        var section = mt * d + t0 * e;

        // t1 is remapped into the right part's own parameter range. For example, t0 = 0.2 and t1 =
        // 0.6 give 0.4 / 0.8 = 0.5.
        t1 = (t1 - t0) / (1.0f - t0);

        var mt2 = 1 - t1;

        var f = mt2 * section + t1 * e;
        var g = mt2 * e + t1 * c;
        var h = mt2 * c + t1 * P3;
        var i = mt2 * f + t1 * g;
        var j = mt2 * g + t1 * h;
        var k = mt2 * i + t1 * j;

        return new BezierF(section, f, i, k);
    }

    /// <summary>
    /// Consumes a maximum distance from the start of the curve,
    /// returning the bezier parameter for exactly this distance.
    /// </summary>
    public float DistanceFromStart(float distance)
    {
        float min = 0.0f;
        float max = 1.0f;
        var t = 0.5f;
        // The bisection compares squared straight-line distance from P0, not arc length. It
        // assumes that distance grows with t, and it stops after 64 halvings or when within 1e-8
        // in squared units.
        distance = Maths.DistanceToQuadrance(distance);

        for (var i = 0; i < 64; ++i)
        {
            var pt = PointAt(t);
            var q = P0.QuadranceTo(pt);

            if (Math.Abs(q - distance) < 1e-8)
                break;

            if (q < distance) min = t;
            else max = t;

            t = 0.5f * min + 0.5f * max;
        }

        return t;
    }

    /// <summary>
    /// Closest Point of Curve to a Given Point
    /// </summary>
    /// <param name="point">Reference Point of the Operation</param>
    /// <returns></returns>
    public float Project(global::Eto.Drawing.PointF point)
    {
        if (IsEmpty)
            return 0.0f;

        var minimum = point.Distance(P0);

        // point coincides with the start of the curve.
        if (minimum < 1e-24)
            return 0.0f;

        var chain = new SegmentChain(P0, P1, P2, P3, 0.0f, 1.0f, 8);

        // The loop condition never ends the loop; the returns inside do. Each pass narrows the
        // chain around the best segment, and the tenth pass always returns.
        for (var i = 1; i > 0; ++i)
        {
            // Little pieces of lines.
            var distance = chain.DistanceTo(point, out var bestIndex, out var _, out var bestT);
            
            // Two passes that give the same distance mean refinement has converged.
            if (Math.Abs(minimum - distance) < 1e-8)
                return bestT;

            minimum = Math.Min(minimum, distance);

            if (chain.Max - chain.Min < 1e-6)
                return bestT;

            // Limits the number of iterations.
            if (i >= 10) return bestT;

            // Recompute: closed in [n-1,n+1], split into the same number of pieces.
            chain = chain.Subdivide(bestIndex - 1, bestIndex + 1, chain.Count);
        }

        throw new InvalidOperationException("BezierF.Project reached an invalid line.");
    }

    public float Distance(global::Eto.Drawing.PointF point)
    {
        var t = Project(point);
        return PointAt(t).Distance(point);
    }

    /// <summary>
    /// Approximates this curve segment with a polyline.
    /// The first point is P0 and the last point is P3, the first and last control points.
    /// </summary>
    /// <param name="maxError">Maximum deviation of the polyline from the true curve.</param>
    /// <returns>Polyline, where first and last always equal P0 and P3.</returns>
    public global::Eto.Drawing.PointF[] ToPolyline(float maxError)
    {
        const float minError = 1e-12f;
        if (maxError <= minError)
            throw new ArgumentException("Maximum error must be a significantly positive value, larger than 1e-12.");

        // collect end, extreme and inflection parameters.
        var listParameters = new List<float>(6) { 0.0f, 1.0f };
        Extremes(out var px, out var py);

        listParameters.AddRange(px);
        listParameters.AddRange(py);
        listParameters.AddRange(Inflections());
        listParameters.Sort();

        // Removal runs from the back so that indices not yet visited do not shift. Out-of-range
        // values are dropped before duplicates are removed.
        for (var i = listParameters.Count - 1; i >= 0; --i)
            if (listParameters[i] < 0.0f || listParameters[i] > 1.0f)
                listParameters.RemoveAt(i);

        // The list is sorted, so equal values are adjacent and one backward pass removes every
        // duplicate.
        for (var i = listParameters.Count - 2; i >= 0; --i)
            if (listParameters[i].Equals(listParameters[i + 1]))
                listParameters.RemoveAt(i);
                
        var pointArray = new global::Eto.Drawing.PointF[listParameters.Count];

        for (var i = 0; i < listParameters.Count; ++i)
            pointArray[i] = PointAt(listParameters[i]);

        var nodes = new SegmentNode[listParameters.Count - 1];

        for (var i = 0; i < nodes.Length; ++i)
            nodes[i] = new SegmentNode(P0, P1, P2, P3, pointArray[i], pointArray[i + 1], listParameters[i], listParameters[i + 1], maxError);

        var listPoints = new List<global::Eto.Drawing.PointF>(100);

        for (var i = 0; i < nodes.Length; ++i)
            nodes[i].AppendToPoints(listPoints);

        // Nodes emit start points only, so P3 closes the polyline.
        listPoints.Add(P3);

        return listPoints.ToArray();
    }

    sealed class SegmentChain
    {
        public SegmentChain(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3, float t0, float t1, int count)
            : this(p0, p1, p2, p3, t0, t1, count, EvaluateBezier(t0, p0, p1, p2, p3), EvaluateBezier(t1, p0, p1, p2, p3))
        {
        }

        SegmentChain(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3, float t0, float t1, int count, global::Eto.Drawing.PointF s0, global::Eto.Drawing.PointF s1)
        {
            _p0 = p0;
            _p1 = p1;
            _p2 = p2;
            _p3 = p3;

            Count = count;
            // _samples[count] is written below, so _parameters must hold count + 1 values running
            // from t0 to t1.
            _parameters = t0.ArrayTo(t1, count);
            _samples = new global::Eto.Drawing.PointF[_parameters.Length];
            // The end samples are passed in, so subdividing reuses points the parent chain already
            // evaluated.
            _samples[0] = s0;
            _samples[count] = s1;

            for (var i = 1; i < count; ++i)
                _samples[i] = EvaluateBezier(_parameters[i], p0, p1, p2, p3);
        }

        readonly global::Eto.Drawing.PointF _p0;
        readonly global::Eto.Drawing.PointF _p1;
        readonly global::Eto.Drawing.PointF _p2;
        readonly global::Eto.Drawing.PointF _p3;

        readonly float[] _parameters;
        readonly global::Eto.Drawing.PointF[] _samples;

        public int Count { get; }

        public float Min => _parameters[0];

        public float Max => _parameters.Last();

        public LineF Segment(int index) => new LineF(_samples[index], _samples[index + 1]);

        public (float, float) Domain(int index) => (_parameters[index], _parameters[index + 1]);

        /// <summary>
        /// Creates a new chain spanning the given segment, divided into a number of pieces.
        /// </summary>
        /// <param name="index">index of the line to subdivide</param>
        /// <param name="count">Number of pieces.</param>
        public SegmentChain Subdivide(int index, int count)
            => Subdivide(index, index, count);

        /// <summary>
        /// Creates a new chain spanning the given range of segments, divided into a number of pieces.
        /// </summary>
        /// <param name="index0">First segment index to subdivide.</param>
        /// <param name="index1">Last segment index to subdivide.</param>
        /// <param name="count">Number of pieces.</param>
        public SegmentChain Subdivide(int index0, int index1, int count)
        {
            index0 = Math.Max(index0, 0);
            index1 = Math.Min(index1, Count - 1);

            var minT = _parameters[index0];
            var maxT = _parameters[index1 + 1];
            var minP = _samples[index0];
            var maxP = _samples[index1 + 1];

            return new SegmentChain(_p0, _p1, _p2, _p3, minT, maxT, count, minP, maxP);
        }

        /// <summary>
        /// Finds segment of lines which is closest to the point,
        /// then computes the <see cref="BezierF"/> parameter in terms of the overall property.
        /// </summary>
        /// <param name="point">Point to project.</param>
        /// <param name="segmentIndex">Segment which is closest.</param>
        /// <param name="segmentParameter">Parameter along segment which is closest.</param>
        /// <param name="bezierParameter">Closest parameter along <see cref="BezierF"/> curve.</param>
        public float DistanceTo(global::Eto.Drawing.PointF point, out int segmentIndex, out float segmentParameter, out float bezierParameter)
        {
            segmentIndex = -1;
            segmentParameter = 0.0f;

            var minimum = float.MaxValue;

            // Find the closest collection of segments, and then find the closest line in that collection.
            // Note: line-wise distance is only close-enough for finding the parameter, and does not guarantee / impede minimal error.
            for (var i = 0; i < _samples.Length - 1; ++i)
            {
                var line = new LineF(_samples[i], _samples[i + 1]);
                var lpt = line.ClosestParameter(point, true);
                var rpt = line.PointAt(lpt);
                var dst = point.QuadranceTo(rpt);

                // The negated comparison also skips NaN distances, so a NaN never becomes the
                // minimum.
                if (!(dst < minimum)) continue;

                minimum = dst;
                segmentIndex = i;
                segmentParameter = lpt;
            }

            // This can only happen when every distance is NaN or there are no segments.
            if (minimum.Equals(float.MaxValue))
                throw new InvalidOperationException("Algorithmic design error in SegmentChain.DistanceTo().");

            // The segment index plus the fraction along it, divided by Count, gives a position in
            // the chain. That position is then mapped onto the chain's own [Min, Max] domain. For
            // example, with 8 pieces, segment 3 at 0.5 over [0.25, 0.5] gives 3.5 / 8 = 0.4375, so
            // t = 0.25 + 0.4375 × 0.25 ≈ 0.359.
            bezierParameter = (segmentIndex + segmentParameter) / Count;
            bezierParameter = Min + bezierParameter * (Max - Min);

            return Maths.QuadranceToDistance(minimum);
        }

        public void InsertDebugGeometry(RhinoDoc doc)
        {
            var result = new Polyline(Count + 1);

            for (var i = 0; i < _samples.Length; ++i)
                result.Add(_samples[i].X, _samples[i].Y, 0.0f);

            doc.Objects.AddPolyline(result);
        }

    }

    // For the purpose of poly-line generation.
    sealed class SegmentNode
    {
        public SegmentNode(global::Eto.Drawing.PointF p0, global::Eto.Drawing.PointF p1, global::Eto.Drawing.PointF p2, global::Eto.Drawing.PointF p3,
            global::Eto.Drawing.PointF point0, global::Eto.Drawing.PointF point1, float t0, float t1, float tolerance)
        {
            _start = point0;

            // The chord is tested against the curve at 30%, 50% and 70% of its parameter span. If
            // any of those deviations exceeds the tolerance, the span is halved at the 50% point
            // and each half is tested again.
            var p = 0.7f * t0 + 0.3f * t1;
            var q = 0.5f * t0 + 0.5f * t1;
            var r = 0.3f * t0 + 0.7f * t1;
            var pp = EvaluateBezier(p, p0, p1, p2, p3);
            var qq = EvaluateBezier(q, p0, p1, p2, p3);
            var rr = EvaluateBezier(r, p0, p1, p2, p3);
            var seg = new LineF(_start, point1);
            var dp = seg.ClosestPoint(pp, true).Distance(pp);
            var dq = seg.ClosestPoint(qq, true).Distance(qq);
            var dr = seg.ClosestPoint(rr, true).Distance(rr);

            if (Maths.Max(dp, dq, dr) > tolerance)
            {
                // Recursion ends only once every piece is within tolerance, which is why
                // ToPolyline rejects a non-positive maxError.
                _node0 = new SegmentNode(p0, p1, p2, p3, _start, qq, t0, q, tolerance);
                _node1 = new SegmentNode(p0, p1, p2, p3, qq, point1, q, t1, tolerance);
            }
        }

        readonly global::Eto.Drawing.PointF _start;
        readonly SegmentNode _node0;
        readonly SegmentNode _node1;

        /// <summary>
        /// Each leaf adds only its start point, so the caller must append the final end point
        /// itself.
        /// </summary>
        public void AppendToPoints(List<global::Eto.Drawing.PointF> points)
        {
            if (_node0 != null)
            {
                _node0.AppendToPoints(points);
                _node1.AppendToPoints(points);
            }
            else
            {
                points.Add(_start);
            }
        }
    }

    #endregion
}
