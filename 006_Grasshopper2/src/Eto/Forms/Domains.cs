using System;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Eto.Forms
{
    /// <summary>
    /// Represents a floating-point number domain.
    /// </summary>
    public readonly struct DomainF : IEquatable<DomainF>
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="DomainF"/> struct.
        /// </summary>
        /// <param name="lower">The lower boundary index.</param>
        /// <param name="upper">The upper boundary index.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        public DomainF(Single lower, Single upper, Double min, Double max)
        {
            Lower = lower;
            Upper = upper;

            Min = min;
            Max = max;

            // This is signed span over signed span, taken as an absolute value. A zero-width pixel
            // range gives infinity or NaN, which then spreads to Pan.
            UnitsPerPixel = Math.Abs((max - min) / (upper - lower));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the minimum value on this <see cref="DomainF"/>.
        /// </summary>
        public Double Min { get; }

        /// <summary>
        /// Gets the maximum value on this <see cref="DomainF"/>.
        /// </summary>
        public Double Max { get; }

        /// <summary>
        /// Gets the middle value on this <see cref="DomainF"/>.
        /// </summary>
        public Double Mid => 0.5 * Min + 0.5 * Max;

        /// <summary>
        /// Gets the lower boundary index on this <see cref="DomainF"/>.
        /// </summary>
        public Single Lower { get; }

        /// <summary>
        /// Gets the upper boundary index on this <see cref="DomainF"/>.
        /// </summary>
        public Single Upper { get; }

        /// <summary>
        /// Gets the number of domain units per pixel.
        /// </summary>
        public Double UnitsPerPixel { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the domain parameter at the specified pixel locus.
        /// </summary>
        /// <param name="pixel">The pixel locus.</param>
        /// <returns>The domain parameter at the specified pixel locus.</returns>
        public Double ParameterAt(Single pixel)
        {
            // The mapping is linear and not clamped. Pixels outside Lower..Upper extrapolate
            // beyond Min..Max.
            var index = (pixel - Lower) / (Upper - Lower);
            return (1 - index) * Min + index * Max;
        }

        /// <summary>
        /// Returns the position on the panel (in pixels) of the specified domain value.
        /// </summary>
        public Single PixelAt(Double parameter)
        {
            var index = (parameter - Min) / (Max - Min);
            return (Single)((1 - index) * Lower + index * Upper);
        }

        /// <summary>
        /// Gets whether or not the specified parameter is visible on this <see cref="DomainF"/>'s boundaries.
        /// </summary>
        public Boolean IsVisible(Double parameter)
        {
            return parameter >= Min && parameter <= Max;
        }

        /// <summary>
        /// Returns a replicate <see cref="DomainF"/>, with different lower and upper boundaries.
        /// </summary>
        public DomainF WithLimits(Single lower, Single upper)
        {
            return new DomainF(lower, upper, Min, Max);
        }

        /// <summary>
        /// Returns a replicate <see cref="DomainF"/> with a different min and max value.
        /// </summary>
        public DomainF WithDomain(Double min, Double max)
        {
            return new DomainF(Lower, Upper, min, max);
        }

        /// <summary>
        /// Translate this <see cref="DomainF"/> by some motion, in terms of "pixel" distance.
        /// </summary>
        public DomainF Pan(Single motion)
        {
            if (motion.Equals(0.0f)) { return this; }

            // The domain moves against the motion. Dragging right by 10 pixels at 0.5 units per
            // pixel lowers Min and Max by 5, so content follows the cursor.
            Double change = UnitsPerPixel * motion;
            return new DomainF(Lower, Upper, Min - change, Max - change);
        }

        /// <summary>
        /// Scale this <see cref="DomainF"/> by some motion, in terms of "pixel" distance from a specified anchor point.
        /// </summary>
        public DomainF Zoom(Single anchor, Single motion)
        {
            if (motion.Equals(0.0f)) { return this; }
            // Each 40 pixels of motion doubles or halves the span: a motion of 40 gives factor 2,
            // and -40 gives 0.5. The anchor's parameter stays fixed.
            Single factor = (Single)Math.Pow(2.0, 0.025 * motion);
            Double anchor_parameter = ParameterAt(anchor);
            Double delta_low = Min - anchor_parameter;
            Double delta_high = Max - anchor_parameter;

            Double newMin = anchor_parameter + factor * delta_low;
            Double newMax = anchor_parameter + factor * delta_high;

            return new DomainF(Lower, Upper, newMin, newMax);
        }

        /// <summary>
        /// Interpolates the linear domain between two <see cref="DomainF"/> instances.
        /// </summary>
        public DomainF Interpolate(DomainF other, Double factor)
        {
            // The exact endpoints return the operands themselves, so the result carries no
            // rounding at the ends.
            if (factor.Equals(0.0)) { return this; }
            if (factor.Equals(1.0)) { return other; }

            // The limits are blended in Single precision and the values in Double, matching the
            // types of the fields.
            Single inv_factor = (Single)(1.0 - factor);

            // Interpolate limits
            Single newLower = inv_factor * Lower + (Single)factor * other.Lower;
            Single newUpper = inv_factor * Upper + (Single)factor * other.Upper;

            Double newMin = (1.0 - factor) * this.Min + factor * other.Min;
            Double newMax = (1.0 - factor) * this.Max + factor * other.Max;

            // Account for floating-point math error
            if (this.Lower.Equals(other.Lower)) { newLower = this.Lower; }
            if (this.Upper.Equals(other.Upper)) { newUpper = this.Upper; }
            if (this.Min.Equals(other.Min)) { newMin = this.Min; }
            if (this.Max.Equals(other.Max)) { newMax = this.Max; }

            return new DomainF(newLower, newUpper, newMin, newMax);
        }

        /// <summary>
        /// Limits this <see cref="DomainF"/> with a soft and hard limit, so that the range of the domain spans from an efficient value lower than a hard limit to an efficient value greater than a hard limit.
        /// </summary>
        public DomainF Limit(Double softMin, Double softMax, Double hardMin, Double hardMax)
        {
            Double min = this.Min;
            Double max = this.Max;

            if (min < softMin)
            {
                // Past the soft limit, the excess is compressed by arctan and never reaches the
                // hard limit. An excess equal to the allowed band gives atan(1)/(π/2) = 0.5, which
                // is half the band.
                min = softMin - ComputeOvershoot(softMin - min, softMin - hardMin);
            }

            if (max > softMax)
            {
                max = softMax + ComputeOvershoot(max - softMax, hardMax - softMax);
            }

            return new DomainF(this.Lower, this.Upper, min, max);
        }

        /// <summary>
        /// Computes the actual overshoot from an overshoot parameter and an allowed overshoot magnitude.
        /// </summary>
        private static Double ComputeOvershoot(Double actualOvershoot, Double allowedOvershoot)
        {
            // A hard limit equal to the soft limit would divide by about zero. The near-zero band
            // magnitude is used directly instead.
            if (Math.Abs(allowedOvershoot) < 1E-24)
            {
                return Math.Abs(allowedOvershoot);
            }

            var possibleOvershoot = Math.Atan(actualOvershoot / allowedOvershoot) / Rhino.RhinoMath.HalfPI;
            return allowedOvershoot * possibleOvershoot;
        }

        #endregion

        #region Comparable, Hashable and Equatable

        /// <inheritdoc/>
        public override Int32 GetHashCode()
        {
            // Four multipliers are used so that swapping Min with Max or Lower with Upper changes
            // the hash.
            return Min.GetHashCode() * Maths.NthPrime(2)
                 ^ Max.GetHashCode() * Maths.NthPrime(12)
                 ^ Lower.GetHashCode() * Maths.NthPrime(72)
                 ^ Upper.GetHashCode() * Maths.NthPrime(102);
        }

        /// <inheritdoc/>
        public override Boolean Equals(Object obj)
        {
            return (obj is DomainF domain) ? this.Equals(domain) : false;
        }

        /// <inheritdoc/>
        public Boolean Equals(DomainF other)
        {
            // Exact equality is used, so NaN fields make a domain unequal to itself.
            return this.Min == other.Min && this.Max == other.Max && this.Lower == other.Lower && this.Upper == other.Upper;
        }

        #endregion
    }

    /// <summary>
    /// Represents a floating-point rectangular 2-dimensional bound.
    /// </summary>
    public struct FrameF
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="FrameF"/> struct.
        /// </summary>
        public FrameF(RectangleF boundary, Double x0, Double x1, Double y0, Double y1)
        {
            // Boundary is normalised, but the domains keep the raw sides. Y maps Bottom to y0 and
            // Top to y1, so y0 sits at the bottom edge.
            Boundary = boundary.MakeIncreasing();
            X = new DomainF(boundary.Left, boundary.Right, x0, x1);
            Y = new DomainF(boundary.Bottom, boundary.Top, y0, y1);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="FrameF"/> struct.
        /// </summary>
        public FrameF(DomainF x, DomainF y)
        {
            X = x;
            Y = y;

            // The y limits may be inverted, since Lower is Bottom. Boundary is rebuilt with its
            // sides in increasing order either way.
            Single yLower = Math.Min(y.Lower, y.Upper);
            Single yHigher = Math.Max(y.Lower, y.Upper);

            Boundary = RectangleF.FromSides(x.Lower, yLower, x.Upper, yHigher);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the X (unworldly horizontal) domain for this <see cref="FrameF"/>.
        /// </summary>
        public DomainF X { get; }

        /// <summary>
        /// Gets the Y (unworldly vertical) domain for this <see cref="FrameF"/>.
        /// </summary>
        public DomainF Y { get; }

        /// <summary>
        /// Gets the OS-bound boundaries for this <see cref="FrameF"/>.
        /// </summary>
        public RectangleF Boundary { get; }

        /// <summary>
        /// Gets whether or not this <see cref="FrameF"/> is in normal form.
        /// </summary>
        public bool IsNormalised => Math.Abs(X.UnitsPerPixel - Y.UnitsPerPixel) < 1E-12;

        #endregion

        #region Methods

        /// <summary>
        /// Converts a local-boundary point location to a 2D point in this <see cref="FrameF"/>'s world.
        /// </summary>
        public Point2d ToContent(PointF boundaryPoint)
        {
            return new Point2d(X.ParameterAt(boundaryPoint.X), Y.ParameterAt(boundaryPoint.Y));
        }

        /// <summary>
        /// Converts a 2D point in this <see cref="FrameF"/>'s world to a boundary point location.
        /// </summary>
        public PointF ToBoundary(Point2d contentPoint)
        {
            return new PointF(X.PixelAt(contentPoint.X), Y.PixelAt(contentPoint.Y));
        }

        /// <summary>
        /// Gets whether or not the specified 2D point is visible on this <see cref="FrameF"/>.
        /// </summary>
        /// <param name="point">The point.</param>
        public Boolean IsVisible(Point2d point)
        {
            return X.IsVisible(point.X) && Y.IsVisible(point.Y);
        }

        /// <summary>
        /// Returns a normalised variant of this <see cref="FrameF"/>, with the same boundaries but modified world to enforce a uniform scaling on the X and Y axes.
        /// </summary>
        public FrameF Normalise()
        {
            // An empty boundary is skipped because normalising to uniform scaling needs a non-zero
            // pixel extent.
            if (IsNormalised || Boundary.IsEmpty) { return this; }

            Movement.NormaliseScaling(
                 innerBounds: Boundary,
                 left: X.Min, right: X.Max,
                 bottom: Y.Min, top: Y.Max,
                 newLeft: out Double newLeft, newRight: out Double newRight,
                 newBottom: out Double newBottom, newTop: out Double newTop);

            DomainF newX = new DomainF(X.Lower, X.Upper, newLeft, newRight);
            DomainF newY = new DomainF(Y.Lower, Y.Upper, newBottom, newTop);

            return new FrameF(newX, newY);
        }

        /// <summary>
        /// Returns a replicate <see cref="FrameF"/> with different boundaries.
        /// </summary>
        public FrameF WithBoundary(RectangleF boundary)
        {
            if (this.Boundary.Equals(boundary)) { return this; }
            return new FrameF(boundary, this.X.Min, this.X.Max, Y.Min, Y.Max);
        }

        /// <summary>
        /// Returns a replicate <see cref="FrameF"/>, with different boundary limits.
        /// </summary>
        public FrameF WithLimits(Double x0, Double x1, Double y0, Double y1)
        {
            return new FrameF(this.Boundary, x0, x1, y0, y1);
        }

        /// <summary>
        /// Pans this <see cref="FrameF"/> from one local-boundary point to another, translating its world in the process.
        /// </summary>
        /// <param name="from">The point to translate from.</param>
        /// <param name="to">The point to translate to.</param>
        public FrameF Pan(PointF from, PointF to)
        {
            if (from.Equals(to)) { return this; }

            Single Δx = to.X - from.X;
            Single Δy = to.Y - from.Y;

            // On an inverted axis the pixel delta is flipped, so content still follows the cursor
            // in the drag direction.
            if (this.X.Lower > this.X.Upper) { Δx *= -1.0f; }
            if (this.Y.Lower > this.Y.Upper) { Δy *= -1.0f; }

            return new FrameF(
                x: this.X.Pan(Δx),
                y: this.Y.Pan(Δy));
        }

        /// <summary>
        /// Scales this <see cref="FrameF"/> using a movement vector in local-boundary space.
        /// </summary>
        /// <param name="from">The originating surface point.</param>
        /// <param name="to">The vertical motion.</param>
        public FrameF Zoom(PointF from, PointF to)
        {
            // Only vertical drag distance drives the zoom, and both axes get the same motion. Each
            // axis zooms about its own coordinate of the start point, which keeps the aspect
            // ratio.
            Single Δy = to.Y - from.Y;
            return new FrameF(
                x: this.X.Zoom(from.X, Δy),
                y: this.Y.Zoom(from.Y, Δy));
        }

        /// <summary>
        /// Inteprolates this <see cref="FrameF"/> with another.
        /// </summary>
        /// <param name="factor">How much to interpolate (between zero and one).</param>
        public FrameF Interpolate(FrameF other, double factor)
        {
            return new FrameF(
                x: this.X.Interpolate(other.X, factor),
                y: this.Y.Interpolate(other.Y, factor));
        }

        /// <summary>
        /// Limits this <see cref="FrameF"/>'s world, in two axes, with soft and hard limits.
        /// </summary>
        public FrameF Limit((Double x0, Double x1, Double y0, Double y1) soft, (Double x0, Double x1, Double y0, Double y1) hard)
        {
            DomainF newX = X.Limit(soft.x0, soft.x1, hard.x0, hard.x1);
            DomainF newY = Y.Limit(soft.y0, soft.y1, hard.y0, hard.y1);
            return new FrameF(newX, newY);
        }

        #endregion
    }
}
