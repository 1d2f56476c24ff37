using System;
using GrasshopperIO;
using Grasshopper2.Parsing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Colour
{
    [IoId("00000000-5bfa-45cd-8428-84036d7b657c")]
    public readonly struct GradientMapping : IStorable
    {
        private readonly double _factor;
        private readonly double _offset;

        public GradientMapping(double g0, double g1)
          : this(g0, g1, g0, g1, false, false)
        {
        }

        public GradientMapping(double g0, double g1, double w0, double w1, bool auto0 = false, bool auto1 = false)
        {
            AutoLower = auto0;
            AutoUpper = auto1;

            // Store gradient limits.
            GradientLower = g0;
            GradientUpper = g1;

            // Check if world limits are too similar, and offset them if so.
            if (w0.NumbersBetween(w1) < 64 || Math.Abs(w1 - w0) < 1e-12)
            {
                // Limits are collapsed into each other.
                // Grow them into a valid interval, keeping their direction.
                double m = 0.5 * (w0 + w1);

                double a, b;
                // The widened interval keeps the original direction. Reversed limits stay
                // reversed, so the gradient stays flipped.
                if (w0 <= w1)
                {
                    a = Math.Min(m.Prev(32), m - 5e-13);
                    b = Math.Max(m.Next(32), m + 5e-13);

                    // Set up limits.
                    w0 = a;
                    w1 = b;
                }
                else
                {
                    b = Math.Min(m.Prev(32), m - 5e-13);
                    a = Math.Max(m.Next(32), m + 5e-13);

                    // Set up limits.
                    w0 = a;
                    w1 = b;
                }
            }

            // Store world limits.
            WorldLower = w0;
            WorldUpper = w1;

            // Check for identity map.
            if (GradientLower == WorldLower && GradientUpper == WorldUpper)
            {
                _offset = 0.0;
                _factor = 1.0;
                return;
            }

            // Compute mapping.
            double dg = GradientUpper - GradientLower;
            double dw = WorldUpper - WorldLower;
            // This is the linear map from world to gradient. For example, gradient 0..1 with world
            // 10..20 gives factor 0.1 and offset −1, so Map(15)=0.5.
            _factor = dg / dw;
            _offset = GradientLower - WorldLower * _factor;
        }

        #region IStorable

        /// <summary>
        /// Missing auto flags read as false, matching Store, which writes them only when true.
        /// </summary>
        public GradientMapping(IReader reader)
          : this(
              reader.Number64("GradientLower"), reader.Number64("GradientUpper"),
              reader.Number64("WorldLower"), reader.Number64("WorldUpper"),
              reader.TryRead<bool>("AutoLower", false), reader.TryRead<bool>("AutoUpper", false))
        {
        }

        public void Store(IWriter writer)
        {
            // Auto flags are written only when true, to keep stored manual mappings minimal.
            if (AutoLower)
            {
                writer.Boolean("AutoLower", AutoLower);
            }
            if (AutoUpper)
            {
                writer.Boolean("AutoUpper", AutoUpper);
            }

            writer.Number64("GradientLower", GradientLower);
            writer.Number64("GradientUpper", GradientUpper);
            writer.Number64("WorldLower", WorldLower);
            writer.Number64("WorldUpper", WorldUpper);
        }

        #endregion IStorable

        /// <summary>
        /// Gets a boolean value indicating whether the lower domain is defined automatically.
        /// </summary>
        public bool AutoLower { get; }

        /// <summary>
        /// Gets a boolean value indicating whether the upper domain is defined automatically.
        /// </summary>
        public bool AutoUpper { get; }

        /// <summary>
        /// If true, the world domain will be automatically updated when presented with a finite statistics object.
        /// </summary>
        public bool HasAutomaticBounds => AutoLower || AutoUpper;

        public double GradientLower { get; }
        public double GradientUpper { get; }

        /// <summary>
        /// Gets the lower limit of this mapping's domain.
        /// </summary>
        public double WorldLower { get; }

        /// <summary>
        /// Gets the upper limit of this mapping's domain.
        /// </summary>
        public double WorldUpper { get; }

        /// <summary>
        /// Gets a boolean value indicating whether this mapping is an identity mapping.
        /// </summary>
        public bool IsIdentity => _factor == 1.0 && _offset == 0.0;

        public override string ToString()
        {
            string s = "from ";
            if (AutoLower)
            {
                s += "auto";
            }
            else
            {
                s += $"{WorldLower:0.######}";
            }
            s += " to ";
            if (AutoUpper)
            {
                s += "auto";
            }
            else
            {
                s += $"{WorldUpper:0.######}";
            }
            return s;
        }

        /// <summary>
        /// Evaluate the linear map.
        /// </summary>
        /// <param name="t">Gradient parameter "t" to map into gradient parameter "tʹ".</param>
        /// <returns>A mapped parameter in world space.</returns>
        public double Map(double t)
        {
            return _offset + t * _factor;
        }

        /// <summary>
        /// Performs the inverse of the linear map of this mapping.
        /// </summary>
        /// <param name="tʹ">Gradient parameter "tʹ" to map into gradient parameter "t".</param>
        /// <returns>A mapped parameter in world space.</returns>
        public double InverseMap(double tʹ)
        {
            // The widening in the constructor keeps the factor away from zero whenever the
            // gradient limits differ.
            return (tʹ - _offset) / _factor;
        }

        /// <summary>
        /// Remap the gradient with new minimum and maximum values.
        /// </summary>
        /// <param name="minimum">New lower world limit, used if the lower limit is automatic.</param>
        /// <param name="maximum">New upper world limit, used if the upper limit is automatic.</param>
        public GradientMapping AutoUpdate(double minimum, double maximum)
        {
            // The manual side keeps its world limit. The constructor still widens the result if
            // the limits collapse.
            double w0 = AutoLower ? minimum : WorldLower;
            double w1 = AutoUpper ? maximum : WorldUpper;
            return new GradientMapping(GradientLower, GradientUpper, w0, w1, AutoLower, AutoUpper);
        }

        /// <summary>
        /// Makes a copy of this <see cref="GradientMapping"/>, but with a different automatic limit
        /// setting.
        /// </summary>
        /// <param name="autoLower">True to turn on automatic lower limits, false to turn on manual lower limits.</param>
        /// <param name="autoUpper">True to turn on automatic upper limits, false to turn on manual upper limits.</param>
        public GradientMapping WithAutomaticLimits(bool autoLower, bool autoUpper)
        {
            return new GradientMapping(GradientLower, GradientUpper, WorldLower, WorldUpper, autoLower, autoUpper);
        }

        #region factory methods

        /// <summary>
        /// Parses a "from a to b" notation.
        /// </summary>
        /// <param name="notation">Notation to parse.</param>
        /// <param name="intrinsicLower">Intrinsic lower limit of the gradient being mapped, to
        /// interpret for auto domains.</param>
        /// <param name="intrinsicUpper">Intrinsic upper limit of the gradient being mapped, to
        /// interpret for auto domains.</param>
        public static Result<GradientMapping> ParseRange(string notation, double intrinsicLower, double intrinsicUpper)
        {
            // Break down the fragments into a list.
            Fragments fragments = Fragments.Create(notation, Fragmentation.Default);

            // We expect two words.
            WordFragment f0 = null;
            WordFragment f1 = null;
            // The first fragment must be "from" or parsing fails at once. After that, the first
            // "to" found ends the lower limit, and later "to" words become part of the upper
            // limit.
            foreach (Fragment fragment in fragments)
            {
                if (f0 is null)
                {
                    // We expect something that looks like "from".
                    if (fragment is WordFragment w0 && w0.Is("from", StringComparison.InvariantCultureIgnoreCase))
                    {
                        f0 = w0;
                    }
                    else
                    {
                        return Result<GradientMapping>.Fail("Domain notation must look like 'from a to b'.",
                          notation, 0, int.MaxValue);
                    }
                }
                else if (f1 is null)
                {
                    // We expect something that looks like "to".
                    if (fragment is WordFragment w1 && w1.Is("to", StringComparison.InvariantCultureIgnoreCase))
                    {
                        f1 = w1;
                    }
                }
            }

            // This will happen if the notation was empty or lacked 'to'.
            if (f0 is null || f1 is null)
            {
              return Result<GradientMapping>.Fail("Domain notation must look like 'from a to b'.",
                  notation, 0, int.MaxValue);
            }

            // Interpret the first limit.
            if (!TryLimit(fragments.After(f0).Before(f1), out double minimum, out bool flush0))
            {
              return Result<GradientMapping>.Fail("Domain notation requires a numeric value or 'auto' in the lower limit.",
                  notation, 0, int.MaxValue);
            }

            // Interpret the second limit.
            if (!TryLimit(fragments.After(f1), out double maximum, out bool flush1))
            {
              return Result<GradientMapping>.Fail("Domain notation requires a numeric value or 'auto' in the upper limit.",
                  notation, 0, int.MaxValue);
            }

            // Ensure infinities if limits are flush.
            if (flush0) minimum = double.NegativeInfinity;
            if (flush1) maximum = double.PositiveInfinity;

            if (flush0 && flush1)
            {
                // When both sides are automatic, the world limits start equal to the intrinsic
                // limits.
                minimum = intrinsicLower;
                maximum = intrinsicUpper;
            }
            else if (flush0)
            {
                // With only the lower side automatic, the world interval spans at least the
                // intrinsic width, ending at the given maximum. For example, intrinsic 0..1 with
                // "from auto to 5" gives a minimum of min(0, 4)=0.
                minimum = Math.Min(intrinsicLower, maximum - (intrinsicUpper - intrinsicLower));
            }
            else if (flush1)
            {
                // With only the upper side automatic, the interval starts at the given minimum.
                // For example, intrinsic 0..1 with "from 3 to auto" gives a maximum of max(1,
                // 4)=4.
                maximum = Math.Max(intrinsicUpper, minimum + (intrinsicUpper - intrinsicLower));
            }

            GradientMapping map = new GradientMapping(intrinsicLower, intrinsicUpper, minimum, maximum, flush0, flush1);

            return Result<GradientMapping>.Succeed(map, notation, 0, int.MaxValue);
        }

        private static bool TryLimit(Fragments view, out double value, out bool auto)
        {
            value = double.NaN;
            auto = false;

            // Try auto.
            if (view.Count == 1 && view.First is WordFragment word
                && word.Is("auto", StringComparison.InvariantCultureIgnoreCase))
            {
                auto = true;
                return true;
            }

            // Try numbers.
            Result<double> num = Interpret.Number(view);
            if (num.Success)
            {
                value = num.Value;
                return true;
            }

            // Try angles.
            Result<Types.Numeric.Angle> angle = Interpret.Angle(view);
            if (angle.Success)
            {
                // Angles are stored as degrees.
                value = angle.Value.Degrees;
                return true;
            }

            // Try dates & times.
            Result<DateTime> dateTime = Interpret.Date(view);
            if (dateTime.Success)
            {
                value = dateTime.Value.ToNumber();
                return true;
            }

            // Try time span.
            Result<TimeSpan> timeSpan = Interpret.Time(view);
            if (timeSpan.Success)
            {
                value = timeSpan.Value.ToNumber();
                return true;
            }

            return false;
        }

        #endregion factory methods
    }
}
