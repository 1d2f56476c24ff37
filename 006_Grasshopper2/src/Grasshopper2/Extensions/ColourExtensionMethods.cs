using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using MathNet.Numerics.Interpolation;
using Maths = Grasshopper2.Maths;
using RhinoColour = System.Drawing.Color;
using DocumentationPlatform;

namespace Grasshopper2.Extensions
{
    /// <summary>
    /// Contains extension methods for the Eto.Drawing.Color class.
    /// </summary>
    public static class ColourExtensionMethods
    {
        #region Colour operations

        /// <summary>
        /// Exponent that HSP coordinates apply to the gamma-adjusted luminance; Sinusoidal_Rgb
        /// undoes it with the literal 1 / 1.4, so both must change together.
        /// </summary>
        private const double LuminanceCoefficient = 1.4;

        #region Vibrance adjustment

        /// <summary>
        /// A monotone curve describing the border for dark vs. light vibrance.
        /// Colour below/right if this curve are considered to have dark vibrance.
        /// Colours above/left of this curve are considered to have light vibrance.
        /// </summary>
        private static IInterpolation _darkCurve;

        #endregion

        #region Creation and conversion

        /// <summary>
        /// Rounds off the colour to the nearest 3 decimals for Red, Green, and Blue,
        /// and to the nearest 3 decimals for Alpha.
        /// </summary>
        public static Color Round(this Color colour)
        {
            float red = (float)Math.Round(colour.R, 3);
            float green = (float)Math.Round(colour.G, 3);
            float blue = (float)Math.Round(colour.B, 3);
            float alpha = (float)Math.Round(colour.A, 3);
            return new Color(red, green, blue, alpha);
        }

        /// <summary>
        /// Creates a new colour with red, green, blue and alpha values
        /// confined to the range [0, 1].
        /// Values outside this range are clipped to the nearest valid one.
        /// </summary>
        public static Color Clip(this Color colour)
        {
            return new Color(
                colour.R.Clip(0, 1),
                colour.G.Clip(0, 1),
                colour.B.Clip(0, 1),
                colour.A.Clip(0, 1));
        }

        #endregion

        #region Hue/Saturation/Brightness

        /// <summary>
        /// Returns the HSB (HSV) Hue of a colour.
        /// </summary>
        public static float GetHue(this Color colour)
        {
            ColorHSB hsb = new ColorHSB(colour);
            return hsb.H;
        }

        /// <summary>
        /// Returns the HSB (HSV) Saturation of a colour.
        /// </summary>
        public static float GetSaturation(this Color colour)
        {
            ColorHSB hsb = new ColorHSB(colour);
            return hsb.S;
        }

        #endregion

        #region Luminance

        /// <summary>
        /// A characteristic colour which is meant to describe its brightness to the human eye.
        /// </summary>
        public static float GetLuminance(this Color colour)
        {
            return colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
        }

        /// <summary>
        /// A characteristic colour which is meant to describe its brightness
        /// to the human eye as measured by some method.
        /// </summary>
        public static float GetLuminance(this Color colour, LuminanceMetric metric)
        {
            float r = colour.R;
            float g = colour.G;
            float b = colour.B;

            switch (metric)
            {
                case LuminanceMetric.Average:
                    // Each weight is a truncated third, so pure white gives 0.99999 and not
                    // exactly 1.
                    return (0.33333f * r) + (0.33333f * g) + (0.33333f * b);

                case LuminanceMetric.Desaturate:
                    float min = r;
                    float max = r;

                    if (b > min)
                        min = b;
                    else
                        max = b;

                    if (g > min)
                        min = g;
                    else if (g < max)
                        max = g;

                    return (0.5f * min) + (0.5f * max);

                case LuminanceMetric.YCbCrPhotometric:
                    return (0.299f * r) + (0.587f * g) + (0.114f * b);

                case LuminanceMetric.HdtvPhotometric:
                    return (0.2126f * r) + (0.7152f * g) + (0.0722f * b);

                case LuminanceMetric.YCbCrGammaAdjusted:
                    // We unapply the colour-space gamma correction (sRGB) assuming a 2.4 power-law on each channel.
                    r = Ungamma(r, 2.4f);
                    g = Ungamma(g, 2.4f);
                    b = Ungamma(b, 2.4f);
                    float l = (0.299f * r) + (0.587f * g) + (0.114f * b);
                    return Gamma(l, 2.4f);

                case LuminanceMetric.HdtvGammaAdjusted:
                    // We unapply the colour-space gamma correction (sRGB) assuming a 2.4 power-law on each channel.
                    r = Ungamma(r, 2.4f);
                    g = Ungamma(g, 2.4f);
                    b = Ungamma(b, 2.4f);

                    l = (0.2126f * r) + (0.7152f * g) + (0.0722f * b);
                    return Gamma(l, 2.4f);

                case LuminanceMetric.YCbCrPerceived:
                    r = 0.299f * (r * r);
                    g = 0.587f * (g * g);
                    b = 0.114f * (b * b);
                    return (float)Math.Sqrt(r + g + b);

                case LuminanceMetric.HdtvPerceived:
                    r = 0.2126f * (r * r);
                    g = 0.7152f * (g * g);
                    b = 0.0722f * (b * b);
                    return (float)Math.Sqrt(r + g + b);

                // Enum values added later must get a case here, or this throws at run time.
                default:
                    throw new InvalidOperationException("Unknown luminance metric: " + metric);
            }
        }

        /// <summary>
        /// Applies power law (a.k.a. gamma) correction to a colour.
        /// The standard gamma-correction factor is 2.2. 
        /// Only the red, green and blue channels are adjusted, alpha is left unchanged.
        /// </summary>
        public static Color Gamma(this Color colour, float factor = 2.2f)
        {
            if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");

            // Gamma with a given factor is Ungamma with the reciprocal, so 2.2 raises each channel
            // to the power 1/2.2.
            return colour.Ungamma(1.0f / factor);
        }

        /// <summary>
        /// Applies inverse-power law (a.k.a. inverse-gamma) correction to a colour.
        /// The standard gamma-correction factor is 2.2. 
        /// Only the red, green and blue channels are adjusted, alpha is left unchanged.
        /// </summary>
        public static Color Ungamma(this Color colour, float factor = 2.2f)
        {
            if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");

            // Negative channels passed to Math.Pow with a fractional exponent yield NaN. Unlike
            // the float overloads below, this method does not guard against that.
            float r = (float)Math.Pow(colour.R, factor);
            float g = (float)Math.Pow(colour.G, factor);
            float b = (float)Math.Pow(colour.B, factor);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Applies a power law (a.k.a. gamma) correction to a value.
        /// The standard gamma-correction factor is 2.2. 
        /// </summary>
        public static float Gamma(float value, float factor)
        {
            if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");

            // Zero and negative inputs return 0 instead of NaN from Math.Pow with a fractional
            // exponent.
            if (value <= 0) return 0;

            return (float)Math.Pow(value, 1.0 / factor);
        }

        /// <summary>
        /// Applies an inverse-power law (a.k.a. inverse-gamma) correction to a value.
        /// The standard gamma-correction factor is 2.2. 
        /// </summary>
        public static float Ungamma(float value, float factor)
        {
            if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");

            if (value <= 0) return 0;

            return (float)Math.Pow(value, factor);
        }

        /// <summary>
        /// Sets the HSL (HSB/HSV) Hue of a colour.
        /// </summary>
        public static Color SetHue(this Color colour, float hue)
        {
            // Hue is wrapped, so 370 becomes 10 and -30 becomes 330.
            hue = Maths.Wrap(hue, 0, 360);
            ColorHSL hsl = new ColorHSL(colour) {H = hue};
            return hsl.ToColor();
        }

        /// <summary>
        /// Sets the HSB Saturation of a colour.
        /// </summary>
        public static Color SetSaturation(this Color colour, float saturation)
        {
            ColorHSB hsl = new ColorHSB(colour);
            hsl.S = saturation;
            return hsl.ToColor();
        }

        /// <summary>
        /// Sets the HSB Brightness of a colour.
        /// </summary>
        public static Color SetBrightness(this Color colour, float brightness)              
        {
            ColorHSB hsb = new ColorHSB(colour) {B = brightness};
            return hsb.ToColor();
        }

        /// <summary>
        /// Changes the apparent greyscale saturation of the colour. 
        /// An amount of 0.0 means the colour does not change, 
        /// and an amount of 1.0 means the colour becomes entirely greyscale.
        /// </summary>
        public static Color Desaturate(this Color colour, float amount, LuminanceMetric metric = LuminanceMetric.YCbCrGammaAdjusted)
        {
            // Zero or negative amounts return the input unchanged. Amounts above 1 are clipped, so
            // they never overshoot past grey.
            if (amount <= 0) return colour;

            amount = amount.Clip(0, 1);

            // Each channel is interpolated towards the single luminance value. An amount of 0.25
            // keeps 75 % of the channel and adds 25 % of the luminance.
            float e = colour.GetLuminance(metric);
            float r = ((1 - amount) * colour.R) + (amount * e);
            float g = ((1 - amount) * colour.G) + (amount * e);
            float b = ((1 - amount) * colour.B) + (amount * e);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Changes the luminace of the colour by converting to the HSL colour space.
        /// If the desired luminance is outside the values available for the hue and saturation,
        /// then the luminance will get clamped at the highest or lowest value.
        /// </summary>
        public static Color SetLuminance(this Color colour, float luminance, LuminanceMetric metric)
        {
            // The conversion goes through ColorHSL and back, so the result carries whatever
            // rounding that round trip introduces.
            ColorHSL hsl = colour;
            ColorHSL result = SetLuminance(hsl, luminance, metric);
            return result;
        }

        /// <summary>
        /// Changes the luminace of the colour by bisection search.
        /// If the desired luminance is outside the values available for the hue and saturation,
        /// then the luminance will get clamped at the highest or lowest value.
        /// </summary>
        public static ColorHSL SetLuminance(this ColorHSL colour, float luminance, LuminanceMetric metric)
        {
            // Targets at or beyond the ends skip the search and return pure black or white
            // lightness, keeping hue, saturation and alpha.
            if (luminance <= 0)
                return new ColorHSL(colour.H, colour.S, 0, colour.A);

            if (luminance >= 1)
                return new ColorHSL(colour.H, colour.S, 1, colour.A);

            // We brake out our much more expensive resolution algorithm.
            float lowerBound = 0;
            float upperBound = 1;
            float trialLuminosity = luminance;

            // Bisection search for the correct luminace setting.
            const float epsilon = 0.0001f;
            // After 16 halvings the interval is 1/65536 wide, far below what a float colour
            // channel can show, so the last trial is returned even if epsilon was not met.
            const int limit = 16;

            // There is no loop condition; every exit is one of the two returns inside.
            for (int i = 1; ; ++i)
            {
                ColorHSL current = new ColorHSL(colour.H, colour.S, trialLuminosity, colour.A);

                // The check sits before the luminance test, so at most 16 luminance evaluations
                // run and the 17th trial is returned unmeasured.
                if (i > limit)
                    return current;

                float diff = GetLuminance(current, metric) - luminance;

                if (Math.Abs(diff) < epsilon)
                    return current;

                // This relies on luminance rising with HSL lightness. A trial that is too dark
                // raises the lower bound, one that is too bright lowers the upper bound.
                if (diff < 0)
                    lowerBound = trialLuminosity;
                else
                    upperBound = trialLuminosity;

                trialLuminosity = (0.5f * lowerBound) + (0.5f * upperBound);
            }
        }

        /// <summary>
        /// Creates/returns a copy of the specified colour with the channel inversion applied.
        /// </summary>
        /// <param name="maintainLuminance">
        /// If true, then the perceived hue will only rotate by 180°. 
        /// If false, then the RGB channels are hard inverted from 0 to 1.
        /// </param>
        /// <remarks>
        /// Invert does not work well with Alpha, so the Alpha is naively preserved in the result.
        /// </remarks>
        public static Color Invert(this Color colour, bool maintainLuminance)
        {
            // The hue is rotated by 180° in HSL while saturation and lightness are kept. The
            // temporary alpha of 1 is replaced by the original alpha in the constructor that
            // follows.
            if (maintainLuminance)
            {
                ColorHSL hsl = colour.ToHSL();
                hsl = new ColorHSL((hsl.H + 180) % 360, hsl.S, hsl.L, 1.0f);
                return new Color(hsl, colour.A);
            }
            else
            {
                // The hard inversion does not clip, so input channels outside 0 to 1 produce
                // outputs outside that range too.
                return new Color(1 - colour.R, 1 - colour.G, 1 - colour.B, colour.A);
            }
        }

        /// <summary>
        /// Creates/returns a copy of the specified colour with the contrast boosted.
        /// </summary>
        /// <param name="contrast">Contrast in the range [0, 1] where 0 means no change, 
        /// and higher values push the colour further towards white (for dark colours) or black (for light colours).
        /// Alpha is interpolated between its original value and 1.</param>
        public static Color Contrast(this Color colour, float contrast = 0.8f)
        {
            Color target = Colors.Black;

            // Dark backgrounds move towards white and light ones towards black, so the result
            // contrasts with the input. Alpha also moves towards the target's alpha of 1.
            if (colour.IsDarkBackground())
                target = Colors.White;

            return colour.MoveTo(target, contrast);
        }

        /// <summary>
        /// True if we could describe the colour as being dark (and thus suitable for having light text on it)
        /// false if we could describe the colour as being light (and thus suitable for having dark text on it).
        /// </summary>
        public static bool IsDarkBackground(this Color colour)
        {
            // The spline is built on first use and cached, so later calls only evaluate it.
            IInterpolation curve = _darkCurve;

            if (curve == null)
            {
                double[] horizontal =
                    {
                        0.000, 0.500, 0.820, 0.933, 0.975
                    };
                double[] vertical =
                    {
                        0.64, 0.61, 0.45, 0.20, 0.00
                    };

                // A natural cubic spline through five points, running from R = 0 up to R = 0.975.
                // Past the last point the R > 0.974 check below returns before the spline is used.
                curve = CubicSpline.InterpolateNatural(horizontal, vertical);
                _darkCurve = curve;
            }

            // Only red and green decide darkness here. Blue is never read, so two colours that
            // differ only in blue always get the same answer.
            float R = colour.R;

            // Very strong red counts as light whatever the green.
            if (R > 0.974) return false;

            float G = colour.G;

            // Green above 0.65 is light for every red, which is a little above the spline's
            // highest value of 0.64.
            if (G > 0.650) return false;

            // These two rectangles sit entirely under the curve. They answer most dark colours
            // without evaluating the spline, for example R = 0.3, G = 0.5 returns true here.
            if (R < 0.820 && G < 0.450) return true;

            if (R < 0.500 && G < 0.610) return true;

            // In the remaining band the colour is dark when green lies below the curve at this
            // red. The curve falls from 0.45 at R = 0.82 to 0.20 at R = 0.933.
            return G < curve.Interpolate(R);
        }

        /// <summary>
        /// Offsets the colour's Red, Green and Blue channels by the specified amount,
        /// and the returns the clipped ([0, 1]) result. 
        /// </summary>
        /// <param name="amount">Amount to increase or decrease the value by in those channels.</param>
        public static Color Offset(this Color colour, float amount)
        {
            return colour.Offset(amount, amount, amount);
        }

        /// <summary>
        /// Offsets the colour's Red, Green and Blue channels by the specified amount,
        /// and the returns the clipped ([0, 1]) result. 
        /// </summary>
        /// <param name="amountRed">Amount to increase or decrease the red channel by.</param>
        /// <param name="amountGreen">Amount to increase or decrease the green channel by.</param>
        /// <param name="amountBlue">Amount to increase or decrease the blue channel by.</param>
        public static Color Offset(this Color colour, float amountRed, float amountGreen, float amountBlue)
        {
            float r = colour.R + amountRed;
            float g = colour.G + amountGreen;
            float b = colour.B + amountBlue;

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Multiplies the colour's Red, Green and Blue channels by the specified amount,
        /// and then returns the clipped ([0, 1]) result.
        /// </summary>
        /// <param name="factor">Factor to multiply the RGB values with.</param>
        public static Color Multiply(this Color colour, float factor)
        {
            // Zero or negative factors give black with the alpha kept, and no multiplication is
            // done.
            if (factor <= 0d)
                return new Color(0f, 0f, 0f, colour.A);

            float r = colour.R * factor;
            float g = colour.G * factor;
            float b = colour.B * factor;

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Applies a multiply blending mode with another colour.
        /// This function results in darker images.
        /// </summary>
        /// <param name="colour">Bottom (original) colour.</param>
        /// <param name="overlay">Top colour to overlay on top of the original.</param>
        public static Color Multiply(this Color colour, Color overlay)
        {
            float r = colour.R * overlay.R;
            float g = colour.G * overlay.G;
            float b = colour.B * overlay.B;

            // The product of two values between 0 and 1 stays between 0 and 1, so no clipping is
            // done here, and the overlay's alpha is ignored.
            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Applies a multiply blending mode the way a physicist would.
        /// If you are multiplying physical things like shadows or light, this is what you want.
        /// </summary>
        /// <param name="colour">Bottom (original) colour.</param>
        /// <param name="overlay">Top colour to overlay on top of the original.</param>
        public static Color MultiplyLinear(this Color colour, Color overlay)
        {
            // The channels are linearised with the default 2.2 factor, multiplied, and re-encoded
            // with the same factor. Blending dark tones this way gives lighter results than
            // Multiply.
            Color linearColour = colour.Ungamma();
            Color linearOverlay = overlay.Ungamma();

            float r = linearColour.R * linearOverlay.R;
            float g = linearColour.G * linearOverlay.G;
            float b = linearColour.B * linearOverlay.B;

            return new Color(r, g, b, colour.A).Gamma();
        }

        /// <summary>
        /// Additively blends an overlay on top of the colour.
        /// </summary>
        /// <param name="colour">Bottom (original) colour.</param>
        /// <param name="overlay">Top colour to overlay on top of the original.</param>
        public static Color Add(this Color colour, Color overlay)
        {
            float r = (colour.R + overlay.R).Clip(0, 1);
            float g = (colour.G + overlay.G).Clip(0, 1);
            float b = (colour.B + overlay.B).Clip(0, 1);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Composites the given top overlay on top of the bottom layer.
        /// This is equivalent to applying an over operator in Porter-Duff terms.
        /// </summary>
        public static Color Composite(this Color bottom, Color top)
        {
            // Handle edge cases.
            if (bottom.A <= 0) return top;
            if (top.A <= 0) return bottom;
            if (top.A >= 1) return top;

            // Compute alpha; keep things bounded, since we might be using raw floats.
            float alpha = bottom.A + (1 - bottom.A) * top.A;
            alpha = alpha.Clip(0, 1);

            // After the edge cases above, alpha is positive for inputs in range. This guard keeps
            // out-of-range inputs from dividing by zero.
            if (alpha <= 0)
                return Colors.Transparent;

            // Composite the individual channels.
            float inverse = 1.0f / alpha;

            float r = inverse * ((top.R * top.A) + ((1 - top.A) * bottom.R * bottom.A));
            float g = inverse * ((top.G * top.A) + ((1 - top.A) * bottom.G * bottom.A));
            float b = inverse * ((top.B * top.A) + ((1 - top.A) * bottom.B * bottom.A));

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);
            
            return new Color(r, g, b, alpha);
        }

        /// <summary>
        /// Pulls the colours' R, G and B channels down by a factor towards zero, ie. darkens the colour.
        /// </summary>
        public static Color Darken(this Color colour, float factor)
        {
            // A factor of 0 leaves the colour as it is, 1 gives black, and values above 1 are
            // clipped to black.
            float r = colour.R * (1 - factor);
            float g = colour.G * (1 - factor);
            float b = colour.B * (1 - factor);

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Pulls the colours' R, G and B channels up by a factor towards one, ie. lightens the colour.
        /// </summary>
        public static Color Lighten(this Color colour, float factor)
        {
            // A factor of 0 leaves the colour as it is and 1 gives white. For example, a channel
            // of 0.2 with a factor of 0.5 becomes 0.6.
            float r = colour.R + factor * (1 - colour.R);
            float g = colour.G + factor * (1 - colour.G);
            float b = colour.B + factor * (1 - colour.B);

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);

            return new Color(r, g, b, colour.A);
        }

        /// <summary>
        /// Moves the R, G, B and/or A channels of this colour towards the corresponding
        /// channels of the target colour. Does not use a perceptual colour space, so don't be surprised
        /// if moving from one hue to another in a straight RGB path passes through some very dark hues
        /// in the middle of the movement.
        /// </summary>
        public static Color MoveTo(this Color colour, Color target, float factor, bool moveAlpha = true)
        {
            // Factors outside 0 to 1 extrapolate past either colour, and the clipping below keeps
            // the result valid.
            float r = colour.R + factor * (target.R - colour.R);
            float g = colour.G + factor * (target.G - colour.G);
            float b = colour.B + factor * (target.B - colour.B);
            float a = colour.A;

            if (moveAlpha) 
                a = colour.A + factor * (target.A - colour.A);

            r = r.Clip(0, 1);
            g = g.Clip(0, 1);
            b = b.Clip(0, 1);
            a = a.Clip(0, 1);

            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Fades a colour in or out based on a transition region.
        /// </summary>
        /// <param name="colour">Base colour.</param>
        /// <param name="t0">Inception of transition. If this value is negative and t1 is positive,
        /// the result will be a fade-out over the transition.
        /// If t0 is positive while t1 is negative, the result will be a fade-in over the transition.</param>
        /// <param name="t1">End of transition.</param>
        /// <param name="t">Control parameter.</param>
        /// <returns>The colour, possibly with a corrected Alpha value to represent fade.</returns>
        public static Color Fade(this Color colour, float t0, float t1, float t)
        {
            // An empty transition has no width to divide by, so the colour is returned as is.
            if (t0 == t1) return colour;
            // A reversed interval is mirrored by negating all three values, which turns a fade-in
            // into the same code path as a fade-out. For example, t0 = 10, t1 = 0, t = 5 becomes
            // t0 = -10, t1 = 0, t = -5.
            if (t0 > t1)
            {
                t0 = -t0;
                t1 = -t1;
                t = -t;
            }

            if (t >= t1) return colour;
            // Beyond the start the colour is fully transparent, but the RGB channels are kept.
            if (t <= t0) return new Color(colour, 0.0f);
            
            // The value is normalised to the range 0 to 1 across the transition. For example, t0 =
            // 0, t1 = 10, t = 5 halves the alpha.
            t = (t - t0) / (t1 - t0);

            return new Color(colour, colour.A * t);
        }

        /// <summary>
        /// Creates a copy of this colour with the given alpha value.
        /// </summary>
        public static Color WithA(this Color colour, float alpha)
        {
            return new Color(colour.R, colour.G, colour.B, alpha.Clip(0, 1));
        }

        /// <summary>
        /// Tries to match a colour to some standard name.
        /// If the standard name matches one of the entries in <see cref="Colors"/>, then the match will succeed.
        /// </summary>
        public static bool TryMatchEtoColorName(this Color colour, out string name)
        {
            if (colour.Equals(Colors.Black))
            {
                name = "Black";
                return true;
            }

            if (colour.Equals(Colors.White))
            {
                name = "White";
                return true;
            }

            if (colour.Equals(Colors.Transparent))
            {
                name = "Transparent";
                return true;
            }

            // Named colours in Colors are opaque apart from Transparent, so translucent colours
            // skip the reflection scan.
            if (colour.A < 1.0f)
            {
                name = null;
                return false;
            }

            // The reflection lists every public static property of Colors. Only those holding a
            // Color are compared, and the first one found wins, so aliases with the same value
            // resolve to whichever comes first.
            foreach (PropertyInfo pi in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField))
            {
                object value = pi.GetValue(null);

                if (value is Color)
                {
                    if (((Color)value).Equals(colour))
                    {
                        name = pi.Name;
                        return true;
                    }
                }
            }

            name = null;
            return false;
        }

        /// <summary>
        /// Tries to parse an exact special colour equal to the provided colour.
        /// Returns <see cref="SpecialColour.None"/> if nothing was parsed.
        /// </summary>
        public static SpecialColour TryParseSpecialColour(this Color colour)
        {
            // Only colours whose alpha, red and green channels equal these exact byte fractions
            // can be special colours. Ordinary colours almost never hit all three, so the check is
            // cheap and rarely gets as far as ToArgb.
            if (colour.A.Equals(3f / 255f))
            {
                if (colour.R.Equals(1f / 255f))
                {
                    if (colour.G.Equals(2f / 255f))
                    {
                        int argb = colour.ToArgb();

                        // The lower bound is exclusive and the upper bound inclusive. Any packed
                        // value inside the range is cast straight to the enum, so SpecialColour's
                        // numeric values must lie in this range for the round trip with ToEto to
                        // hold.
                        if (argb > 0x03010204 && argb <= 0x03010229)
                            return (SpecialColour)argb;
                    }
                }
            }

            return SpecialColour.None;
        }

        /// <summary>
        /// Sanitises a colour so it can be used for showing in an icon.
        /// </summary>
        public static Color ToUiColour(this Color colour, bool removeAlpha = true)
        {
            // Special colours are resolved before the alpha is stripped, because their alpha
            // channel is part of the encoding and not a real transparency.
            var special = TryParseSpecialColour(colour);

            if (special != SpecialColour.None)
                return special.UiColour();

            if (removeAlpha)
            {
                // The exact comparison avoids creating a new colour when alpha is already 1.
                if (!colour.A.Equals(1.0f))
                    colour = colour.WithA(1.0f);
            }

            return colour;
        }

        /// <summary>
        /// Returns a user-friendly name of the special icon colour.
        /// For instance, <see cref="SpecialColour.BackgroundFirm"/> becomes Background (firm).
        /// </summary>
        public static string UiName(this SpecialColour colour)
        {
            switch (colour)
            {
                default:
                    return $"{colour}";
                case SpecialColour.None:
                    return "Unset icon colour…";
                case SpecialColour.BackgroundWeak:
                    return "Background (weak)";
                case SpecialColour.BackgroundFirm:
                    return "Background (firm)";
                case SpecialColour.BackgroundStark:
                    return "Background (stark)";
                case SpecialColour.ForegroundWeak:
                    return "Foreground (weak)";
                case SpecialColour.ForegroundFirm:
                    return "Foreground (firm)";
                case SpecialColour.ForegroundStark:
                    return "Foreground (stark)";
                case SpecialColour.AnalysisEdge:
                    return "Analysis (edge)";
                case SpecialColour.AnalysisDark:
                    return "Analysis (dark)";
                case SpecialColour.AnalysisLight:
                    return "Analysis (light)";
                case SpecialColour.AnalysisShine:
                    return "Analysis (shine)";
                case SpecialColour.InputEdge:
                    return "Input (edge)";
                case SpecialColour.InputDark:
                    return "Input (dark)";
                case SpecialColour.InputLight:
                    return "Input (light)";
                case SpecialColour.InputShine:
                    return "Input (shine)";
                case SpecialColour.OutputEdge:
                    return "Output (edge)";
                case SpecialColour.OutputDark:
                    return "Output (dark)";
                case SpecialColour.OutputLight:
                    return "Output (light)";
                case SpecialColour.OutputShine:
                    return "Output (shine)";
                case SpecialColour.SymbolicEdge:
                    return "Symbolic (edge)";
                case SpecialColour.SymbolicDark:
                    return "Symbolic (dark)";
                case SpecialColour.SymbolicLight:
                    return "Symbolic (light)";
                case SpecialColour.SymbolicShine:
                    return "Symbolic (shine)";
            }
        }

        /// <summary>
        /// Gets a user-friendly description of the given special colour.
        /// </summary>
        public static string UiInfo(this SpecialColour colour)
        {
            switch (colour)
            {
                default:
                    return string.Empty;
                case SpecialColour.None:
                    return "This is not a known icon contextual colour.";
                case SpecialColour.Background:
                    return "Colour underneath the icon.";
                case SpecialColour.BackgroundWeak:
                    return "Transparent version of the normal background colour.";
                case SpecialColour.BackgroundFirm:
                    return "An amplified version of the background colour.";
                case SpecialColour.BackgroundStark:
                    return "An extreme version of the background colour.";
                case SpecialColour.Foreground:
                    return "Colour which contrasts with the background while retaining a similar hue.";
                case SpecialColour.ForegroundWeak:
                    return "Transparent version of the normal foreground colour.";
                case SpecialColour.ForegroundFirm:
                    return "Strong contrast with the background.";
                case SpecialColour.ForegroundStark:
                    return "Extreme contrast with the background. Always either pure black or pure white.";
                case SpecialColour.Unselected:
                    return "Colour of unselected objects. Usually a dim grey.";
                case SpecialColour.Selected:
                    return "Colour of selected objects. Usually a vibrant yellow.";
                case SpecialColour.Hint:
                    return "Standard information colour. Usually a deep blue.";
                case SpecialColour.Success:
                    return "Standard success colour. Usually a cool green.";
                case SpecialColour.Warning:
                    return "Standard warning colour. Usually a warm yellow.";
                case SpecialColour.Error:
                    return "Standard error colour. Usually a full red.";
                case SpecialColour.Shine:
                    return "Standard highlight colour. A transparent white.";
                case SpecialColour.Shade:
                    return "Standard shadow colour. A transparent black.";
                case SpecialColour.Bland:
                    return "Standard blanding colour. A transparent grey.";
                case SpecialColour.Analysis:
                    return "Standard colour for hinting at analytical icon elements.";
                case SpecialColour.AnalysisDark:
                    return "Standard colour for shaded analytic areas.";
                case SpecialColour.AnalysisLight:
                    return "Standard colour for lit analytic areas.";
                case SpecialColour.AnalysisShine:
                    return "Standard colour for highlighted analytic areas.";
                case SpecialColour.AnalysisEdge:
                    return "Standard colour for the edges of analytic elements bordering on the background.";
                case SpecialColour.Input:
                    return "Standard colour for hinting at input or contextual icon elements.";
                case SpecialColour.InputDark:
                    return "Standard colour for shaded input or contextual areas.";
                case SpecialColour.InputLight:
                    return "Standard colour for lit input or contextual areas.";
                case SpecialColour.InputShine:
                    return "Standard colour for highlighted input or contextual areas.";
                case SpecialColour.InputEdge:
                    return "Standard colour for the edges of input or contextual elements bordering on the background.";
                case SpecialColour.Output:
                    return "Standard colour for hinting at output or geometric icon elements.";
                case SpecialColour.OutputDark:
                    return "Standard colour for shaded output or geometric areas.";
                case SpecialColour.OutputLight:
                    return "Standard colour for lit output or geometric areas.";
                case SpecialColour.OutputShine:
                    return "Standard colour for highlighted output or geometric areas.";
                case SpecialColour.OutputEdge:
                    return "Standard colour for the edges of output or geometric elements bordering on the background.";
                case SpecialColour.Symbolic:
                    return "Standard colour for hinting at symbolic icon elements.";
                case SpecialColour.SymbolicDark:
                    return "Standard colour for shaded symbolic areas.";
                case SpecialColour.SymbolicLight:
                    return "Standard colour for lit symbolic areas.";
                case SpecialColour.SymbolicShine:
                    return "Standard colour for highlighted symbolic areas.";
                case SpecialColour.SymbolicEdge:
                    return "Standard colour for the edges of symbolic elements bordering on the background.";
            }
        }

        /// <summary>
        /// Gets a colour meant for having a prominently visible visual clue about context with standard default preferences.
        /// </summary>
        public static Color UiColour(this SpecialColour colour)
        {
            if (colour == SpecialColour.None) return Colors.Transparent;
            // Light grey is the fallback. It stays in place if reading the system colour throws,
            // so this method still returns a colour without a live UI toolkit.
            Color bg = new Color(0.9f, 0.9f, 0.9f, 1f);

            try
            {
                bg = SystemColors.Control;
            }
            catch
            {
            }

            var result = colour.Resolve(bg);

            // Translucent results are pushed half-way to opaque and then flattened onto the
            // background, so the returned swatch is fully visible. For example, alpha 0.4 becomes
            // 0.7 before compositing.
            if (result.A < 1.0f)
                result = bg.Composite(result.WithA(0.5f * result.A + 0.5f));

            return result;
        }

        /// <summary>
        /// Encodes a special colour as a raw colour value.
        /// </summary>
        public static Color ToEto(this SpecialColour colour)
        {
            // None has no encoding that TryParseSpecialColour would map back, so it is rejected
            // instead of producing an ordinary colour.
            if (colour == SpecialColour.None)
                throw new ArgumentException("The SpecialColour.None may not be used in the ToEto() method.");

            // The enum value is used as the packed ARGB integer, which is the form
            // TryParseSpecialColour recognises when reading it back.
            return Color.FromArgb((int)colour);
        }

        /// <summary>
        /// Resolves a contextual colour into an actual colour. 
        /// This function always produces a valid colour.
        /// </summary>
        /// <param name="colour">Abstract colour to resolve.</param>
        /// <param name="background">Background colour onto which the abstract colour should adapt.</param>
        /// <param name="palette">A palette of colours used for the zero-level. If null, <see cref="IconPalette.Fallback"/> is used.</param>
        public static Color Resolve(this SpecialColour colour, Color background, IconPalette palette = null)
        {
            // A null palette falls back to the shared one, so palette-backed cases never
            // dereference null.
            palette = palette ?? IconPalette.Fallback;
            var backgroundColour = background;

            // Eto often returns (0,0,0,0) for system colours which are not set by the user
            if (background.A == 0)
                backgroundColour = SystemColors.Control;

            switch (colour)
            {
                // Values with no case here, including None, come back as a loud pink, so
                // unresolved colours are easy to spot instead of throwing.
                default:
                    return Colors.DeepPink;

                case SpecialColour.Background:
                    return backgroundColour;

                case SpecialColour.BackgroundWeak:
                    return backgroundColour.WithA(0.4f);

                case SpecialColour.Foreground:
                    return backgroundColour.Contrast(0.5f);

                case SpecialColour.ForegroundWeak:
                    return backgroundColour.Contrast(0.5f).WithA(0.4f);

                case SpecialColour.ForegroundFirm:
                    return backgroundColour.Contrast(0.8f);

                case SpecialColour.ForegroundStark:
                    // Full contrast moves the colour all the way to black or white. Removing
                    // saturation then makes sure the result is a pure grey.
                    return backgroundColour.Contrast(1f).SetSaturation(0);

                case SpecialColour.Shine:
                    return new Color(1f, 1f, 1f, 0.7f);

                case SpecialColour.Shade:
                    return new Color(0f, 0f, 0f, 0.3f);

                case SpecialColour.Bland:
                    return new Color(0.5f, 0.5f, 0.5f, 0.5f);

                case SpecialColour.Unselected:
                    return palette.Unselected;

                case SpecialColour.Selected:
                    return palette.Selected;

                case SpecialColour.Hint:
                    return palette.Hint;

                case SpecialColour.Success:
                    return palette.Success;

                case SpecialColour.Warning:
                    return palette.Warning;

                case SpecialColour.Error:
                    return palette.Error;

                case SpecialColour.Analysis:
                    return palette.Analysis;

                case SpecialColour.AnalysisDark:
                    return palette.AnalysisDark;

                case SpecialColour.AnalysisLight:
                    return palette.AnalysisLight;

                case SpecialColour.AnalysisShine:
                    return palette.AnalysisShine;

                case SpecialColour.Input:
                    return palette.Input;

                case SpecialColour.InputDark:
                    return palette.InputDark;

                case SpecialColour.InputLight:
                    return palette.InputLight;

                case SpecialColour.InputShine:
                    return palette.InputShine;

                case SpecialColour.Output:
                    return palette.Output;

                case SpecialColour.OutputDark:
                    return palette.OutputDark;

                case SpecialColour.OutputLight:
                    return palette.OutputLight;

                case SpecialColour.OutputShine:
                    return palette.OutputShine;

                case SpecialColour.Symbolic:
                    return palette.Symbolic;

                case SpecialColour.SymbolicDark:
                    return palette.SymbolicDark;

                case SpecialColour.SymbolicLight:
                    return palette.SymbolicLight;

                case SpecialColour.SymbolicShine:
                    return palette.SymbolicShine;

                // Edge-of background colours.
                case SpecialColour.BackgroundFirm:
                    // The alpha is left alone so a translucent background stays translucent. Only
                    // the RGB moves half-way towards the darker or lighter extreme.
                    return backgroundColour.MoveTo(backgroundColour.IsDarkBackground() ? Colors.Black : Colors.White, 0.5f, false);

                case SpecialColour.BackgroundStark:
                    return backgroundColour.IsDarkBackground() ? Colors.Black : Colors.White;

                case SpecialColour.AnalysisEdge:
                    // The edge variants pick the palette entry that stands out from the
                    // background: the shine tone on dark backgrounds and the dark tone on light
                    // ones.
                    return backgroundColour.IsDarkBackground() ? palette.AnalysisShine : palette.AnalysisDark;

                case SpecialColour.InputEdge:
                    return backgroundColour.IsDarkBackground() ? palette.InputShine : palette.InputDark;

                case SpecialColour.OutputEdge:
                    return backgroundColour.IsDarkBackground() ? palette.OutputShine : palette.OutputDark;

                case SpecialColour.SymbolicEdge:
                    return backgroundColour.IsDarkBackground() ? palette.SymbolicShine : palette.SymbolicDark;

            }
        }

        /// <summary>
        /// Adjusts a special colour contextually based on levels.
        /// This can be used to create a nested special colour, for instance
        /// showing :Input:Curve, showing that Curve not only applies to Input
        /// but also is to be considered a particular curvy instance of Input.
        /// 
        /// +1 tends to lighten the colour.
        /// -1 tends to darken the colour.
        /// 0 leaves the colour unchanged.
        /// </summary>
        public static SpecialColour AdjustLevel(this SpecialColour colour, int level)
        {
            // Level 0 returns before clipping, so every family member, including unknown values,
            // passes through unchanged.
            if (level == 0)
                return colour;

            // Levels beyond ±3 behave like ±3, because each family has only four steps: dark,
            // base, light and shine.
            level = Maths.Clip(level, -3, 3);

            switch (colour)
            {
                // Shine is the top of its family, so positive levels leave it there. Negative
                // levels step down one tone per level.
                case SpecialColour.AnalysisShine:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.AnalysisDark;
                        case -2:
                            return SpecialColour.Analysis;
                        case -1:
                            return SpecialColour.AnalysisLight;
                        case 1:
                            return colour;
                        case 2:
                            return colour;
                        case 3:
                            return colour;
                        default:
                            return colour;
                    }

                case SpecialColour.AnalysisLight:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.AnalysisDark;
                        case -2:
                            return SpecialColour.AnalysisDark;
                        case -1:
                            return SpecialColour.Analysis;
                        case 1:
                            return SpecialColour.AnalysisShine;
                        case 2:
                            return SpecialColour.AnalysisShine;
                        case 3:
                            return SpecialColour.AnalysisShine;
                        default:
                            return colour;
                    }

                case SpecialColour.Analysis:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.AnalysisDark;
                        case -2:
                            return SpecialColour.AnalysisDark;
                        case -1:
                            return SpecialColour.AnalysisDark;
                        case 1:
                            return SpecialColour.AnalysisLight;
                        case 2:
                            return SpecialColour.AnalysisShine;
                        case 3:
                            return SpecialColour.AnalysisShine;
                        default:
                            return colour;
                    }

                // Dark is the bottom of its family, so negative levels leave it there. Positive
                // levels step up one tone per level.
                case SpecialColour.AnalysisDark:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.AnalysisDark;
                        case -2:
                            return SpecialColour.AnalysisDark;
                        case -1:
                            return SpecialColour.AnalysisDark;
                        case 1:
                            return SpecialColour.Analysis;
                        case 2:
                            return SpecialColour.AnalysisLight;
                        case 3:
                            return SpecialColour.AnalysisShine;
                        default:
                            return colour;
                    }

                case SpecialColour.InputShine:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.InputDark;
                        case -2:
                            return SpecialColour.Input;
                        case -1:
                            return SpecialColour.InputLight;
                        case 1:
                            return colour;
                        case 2:
                            return colour;
                        case 3:
                            return colour;
                        default:
                            return colour;
                    }

                case SpecialColour.InputLight:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.InputDark;
                        case -2:
                            return SpecialColour.InputDark;
                        case -1:
                            return SpecialColour.Input;
                        case 1:
                            return SpecialColour.InputShine;
                        case 2:
                            return SpecialColour.InputShine;
                        case 3:
                            return SpecialColour.InputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.Input:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.InputDark;
                        case -2:
                            return SpecialColour.InputDark;
                        case -1:
                            return SpecialColour.InputDark;
                        case 1:
                            return SpecialColour.InputLight;
                        case 2:
                            return SpecialColour.InputShine;
                        case 3:
                            return SpecialColour.InputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.InputDark:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.InputDark;
                        case -2:
                            return SpecialColour.InputDark;
                        case -1:
                            return SpecialColour.InputDark;
                        case 1:
                            return SpecialColour.Input;
                        case 2:
                            return SpecialColour.InputLight;
                        case 3:
                            return SpecialColour.InputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.OutputShine:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.OutputDark;
                        case -2:
                            return SpecialColour.Output;
                        case -1:
                            return SpecialColour.OutputLight;
                        case 1:
                            return colour;
                        case 2:
                            return colour;
                        case 3:
                            return colour;
                        default:
                            return colour;
                    }

                case SpecialColour.OutputLight:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.OutputDark;
                        case -2:
                            return SpecialColour.OutputDark;
                        case -1:
                            return SpecialColour.Output;
                        case 1:
                            return SpecialColour.OutputShine;
                        case 2:
                            return SpecialColour.OutputShine;
                        case 3:
                            return SpecialColour.OutputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.Output:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.OutputDark;
                        case -2:
                            return SpecialColour.OutputDark;
                        case -1:
                            return SpecialColour.OutputDark;
                        case 1:
                            return SpecialColour.OutputLight;
                        case 2:
                            return SpecialColour.OutputShine;
                        case 3:
                            return SpecialColour.OutputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.OutputDark:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.OutputDark;
                        case -2:
                            return SpecialColour.OutputDark;
                        case -1:
                            return SpecialColour.OutputDark;
                        case 1:
                            return SpecialColour.Output;
                        case 2:
                            return SpecialColour.OutputLight;
                        case 3:
                            return SpecialColour.OutputShine;
                        default:
                            return colour;
                    }

                case SpecialColour.SymbolicShine:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.SymbolicDark;
                        case -2:
                            return SpecialColour.Symbolic;
                        case -1:
                            return SpecialColour.SymbolicLight;
                        case 1:
                            return colour;
                        case 2:
                            return colour;
                        case 3:
                            return colour;
                        default:
                            return colour;
                    }

                case SpecialColour.SymbolicLight:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.SymbolicDark;
                        case -2:
                            return SpecialColour.SymbolicDark;
                        case -1:
                            return SpecialColour.Symbolic;
                        case 1:
                            return SpecialColour.SymbolicShine;
                        case 2:
                            return SpecialColour.SymbolicShine;
                        case 3:
                            return SpecialColour.SymbolicShine;
                        default:
                            return colour;
                    }

                case SpecialColour.Symbolic:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.SymbolicDark;
                        case -2:
                            return SpecialColour.SymbolicDark;
                        case -1:
                            return SpecialColour.SymbolicDark;
                        case 1:
                            return SpecialColour.SymbolicLight;
                        case 2:
                            return SpecialColour.SymbolicShine;
                        case 3:
                            return SpecialColour.SymbolicShine;
                        default:
                            return colour;
                    }

                case SpecialColour.SymbolicDark:
                    switch (level)
                    {
                        case -3:
                            return SpecialColour.SymbolicDark;
                        case -2:
                            return SpecialColour.SymbolicDark;
                        case -1:
                            return SpecialColour.SymbolicDark;
                        case 1:
                            return SpecialColour.Symbolic;
                        case 2:
                            return SpecialColour.SymbolicLight;
                        case 3:
                            return SpecialColour.SymbolicShine;
                        default:
                            return colour;
                    }

                // Colours outside the four families, such as Background or Error, have no levels
                // and are returned unchanged.
                default:
                    return colour;
            }
        }

        /// <summary>
        /// Converts an Eto colour into a System.Drawing colour.
        /// </summary>
        public static RhinoColour ToGdi(this Color color)
        {
            // Eto's byte properties can fall outside 0 to 255 when float channels are out of
            // range, and System.Drawing throws on such values, so each one is clipped first.
            return RhinoColour.FromArgb(color.Ab.Clip(0, 255), color.Rb.Clip(0, 255), color.Gb.Clip(0, 255), color.Bb.Clip(0, 255));
        }

        /// <summary>
        /// Converts a System.Drawing colour into an Eto colour.
        /// </summary>
        public static Color ToEto(this RhinoColour color)
        {
            // Eto's overload takes red, green, blue and then alpha, unlike the ARGB ordering in
            // System.Drawing.
            return Color.FromArgb(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Creates/returns an image of raw uniform colour.
        /// </summary>
        public static Bitmap ToBitmap(this Color color, int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Width and height must be strictly positive numbers.");

            var bmp = new Bitmap(width, height, PixelFormat.Format32bppRgba);

            // The lock is released by the using block before the bitmap is returned, so callers
            // receive an unlocked image.
            using (BitmapData pixels = bmp.Lock())
            {
                var bounds = new Rectangle(0, 0, width, height);
                pixels.ClearRectangle(bounds, color);
            }

            return bmp;
        }

        /// <summary>
        /// Returns the background palette for a fresh form in the given state.
        /// The first colour is the background colour,
        /// the second colour is the foreground colour.
        /// </summary>
        public static (Color, Color) Palette(this ProcessState state)
        {
            switch (state)
            {
                default:
                    return (Colors.LightGrey, Colors.Black);
                // The enum's zero value is matched before the named states and gets black on
                // white. Any other value outside these cases falls to the grey default.
                case default(ProcessState):
                    return (Colors.Black, Colors.White);
                case ProcessState.Write:
                    return (Colors.Gold, Colors.Black);
                case ProcessState.Postpone:
                    return (Colors.LightGrey, Colors.DimGray);
                case ProcessState.Proof:
                    return (Colors.SkyBlue, Colors.RoyalBlue);
                case ProcessState.Rewrite:
                    return (Colors.OrangeRed, Colors.White);
                case ProcessState.Review:
                    return (Colors.Purple, Colors.White);
                case ProcessState.Finished:
                    return (Colors.PaleGreen, Colors.DarkGreen);
            }
        }

        /// <summary>
        /// Picks a colour from the palette that "appears" least alike any of the other provided colours.
        /// </summary>
        public static Color PickLeastAlike(this Color[] palette, IEnumerable<Color> colours)
        {
            Color[] cs = colours.ToArray();
            // This is a maximin search. Each palette entry is scored by its distance to the
            // nearest given colour, and the entry with the largest such distance wins.
            var max = new Maths.MaximumSearch<int>( (0, double.MaxValue), 0, -1);

            for (int p = 0; p < palette.Length; p++)
            {
                // If no colours are given, every entry scores MaxValue, and the search's own tie
                // rule decides among them.
                double pDist = double.MaxValue;

                for (int i = 0; i < cs.Length; i++)
                {
                    double distance = Maths.Distance(Maths.ColourMetric.HspNormalised, palette[p], cs[i]);
                    pDist = Maths.Min(pDist, distance);

                    // Once an entry's nearest distance falls below the best score found so far, it
                    // can no longer win, so the remaining comparisons for that entry are skipped.
                    if (pDist < max.Boundary)
                        break;
                }

                max.Consider(pDist, p);
            }

            return palette[max.Instance];
        }

        /// <summary>
        /// Returns a standard short name for the colour space, 
        /// for example "HSL" for HSL and "Lab" for Lab.
        /// </summary>
        public static string ToName(this Space space)
        {
            switch (space)
            {
                case Space.Rgb:
                    return "RGB"; // Official
                case Space.RgbLinear:
                    return "linRGB";
                case Space.Cmy:
                    return "CMY"; // Official
                case Space.Cmyk:
                    return "CMYK"; // Official
                case Space.Hsv:
                    return "HSV"; // Official
                case Space.Hsl:
                    return "HSL"; // Official
                case Space.Hsp:
                    return "HSP"; // Official
                case Space.Lab:
                    return "Lab"; // Almost official (CIE-L*a*b*)
                case Space.Oklab:
                    return "Oklab"; // Almost official (Oklab)
                case Space.Xyz:
                    return "XYZ"; // Almost official (CIE-XYZ)
                case Space.Yxy:
                    return "Yxy"; // Almost official (CIE-Yxy)
                default:
                    return "???";
            }
        }

        /// <summary>
        /// Returns a standard short name for the colour space, 
        /// for example "HSL" for HSL and "Lab" for Lab.
        /// </summary>
        public static string ToName(this Space3 space)
        {
            return ((Space)space).ToName();
        }

        /// <summary>
        /// Returns the official standard name for the colour space, for example "HSL" for HSL or "CIE-L*a*b*" for Lab.
        /// </summary>
        public static string ToOfficialName(this Space space)
        {
            switch (space)
            {
                case Space.Rgb:
                    return "RGB"; // Official
                case Space.RgbLinear:
                    return "Linear RGB";
                case Space.Cmy:
                    return "CMY"; // Official
                case Space.Cmyk:
                    return "CMYK"; // Official
                case Space.Hsv:
                    return "HSV"; // Official
                case Space.Hsl:
                    return "HSL"; // Official
                case Space.Hsp:
                    return "H*SP"; // Official
                case Space.Lab:
                    return "CIE-L*a*b*"; // Almost official (CIE-L*a*b*)
                case Space.Oklab:
                    return "Oklab"; // Almost official (Oklab)
                case Space.Xyz:
                    return "CIE-XYZ"; // Almost official (CIE-XYZ)
                case Space.Yxy:
                    return "CIE-Yxy"; // Almost official (CIE-Yxy)
                default:
                    return "???";
            }
        }


        /// <summary>
        /// Returns the official standard name for the colour space, for example "HSL" for HSL or "CIE-L*a*b*" for Lab.
        /// </summary>
        public static string ToOfficialName(this Space3 space)
        {
            return ((Space)space).ToOfficialName();
        }

        #endregion

        #region Colour coordinates

        /// <summary>
        /// Gets RGB coordinates in standard space.
        /// </summary>
        public static void Rgb_CubeStandard(this Color colour, out double x, out double y, out double z)
        {
            x = colour.R;
            y = colour.G;
            z = colour.B;
        }

        /// <summary>
        /// Gets RGB coordinates in gamma-inverted space.
        /// </summary>
        public static void Rgb_CubeGamma(this Color colour, out double x, out double y, out double z)
        {
            x = Gamma(colour.R, 2.4f);
            y = Gamma(colour.G, 2.4f);
            z = Gamma(colour.B, 2.4f);
        }

        /// <summary>
        /// Gets RGB coordinates in inverted-square space.
        /// </summary>
        public static void Rgb_CubeSquare(this Color colour, out double x, out double y, out double z)
        {
            x = colour.R * colour.R;
            y = colour.G * colour.G;
            z = colour.B * colour.B;
        }

        /// <summary>
        /// Gets Cartesian x, y and z (0 to 1) coordinates of the <em>HSL</em> colour space.
        /// </summary>
        public static void Rgb_CylinderHsl(this Color colour, out double x, out double y, out double z)
        {
            ColorHSL hsl = colour.ToHSL();
            // Hue is turned into an angle in radians and saturation into the radius, so lightness
            // 0 to 1 maps to z from -1 to 1.
            double H = (Math.PI * hsl.H) / 180.0;
            double L = hsl.L;
            double S = hsl.S;

            x = S * Math.Cos(H);
            y = S * Math.Sin(H);
            z = (2 * L) - 1;
        }

        /// <summary>
        /// Gets Cartesian x, y and z (0 to 1) coordinates of the <em>HSV</em> colour space.
        /// </summary>
        public static void Rgb_CylinderHsv(this Color colour, out double x, out double y, out double z)
        {
            ColorHSB hsb = colour.ToHSB();
            double H = (Math.PI * hsb.H) / 180.0;
            double L = hsb.B;
            double S = hsb.S;

            x = S * Math.Cos(H);
            y = S * Math.Sin(H);
            z = (2 * L) - 1;
        }

        /// <summary>
        /// Gets Cartesian x, y and z (0 to 1) coordinates of the <em>HSP</em> colour space.
        /// </summary>
        public static void Rgb_CylinderHsp(this Color colour, out double x, out double y, out double z)
        {
            ColorHSL hsl = colour.ToHSL();
            double H = (Math.PI * hsl.H) / 180.0;
            double L = colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
            // Raising to the power 1.4 lowers mid luminances. For example, 0.5 becomes about 0.38,
            // which spreads out the lighter colours along z.
            L = Math.Pow(L, LuminanceCoefficient);
            double S = hsl.S;

            x = S * Math.Cos(H);
            y = S * Math.Sin(H);
            z = (2 * L) - 1;
        }

        /// <summary>
        /// Gets Cartesian x, y and z (0 to 1) coordinates of the <em>HSP</em> colour space.
        /// </summary>
        public static void Rgb_Sinusoidal(this Color colour, out double x, out double y, out double z)
        {
            ColorHSL hsl = colour.ToHSL();
            double H = 0.017453292519943295 * hsl.H;
            double L = colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
            L = Math.Pow(L, LuminanceCoefficient);
            double S = hsl.S;
            // The radius scales with sin(πL), which is 0 at black and at white and reaches 0.5 at
            // mid luminance. The solid therefore pinches to points at both ends.
            double M = 0.5 * Math.Sin(Math.PI * L);

            x = M * S * Math.Cos(H);
            y = M * S * Math.Sin(H);
            z = (2 * L) - 1;
        }

        /// <summary>
        /// Converts Cartesian coordinates in real space back to their respective colours.
        /// Inverse of Rgb_Sinusoidal method.
        /// </summary>
        public static Color Sinusoidal_Rgb(double x, double y, double z)
        {
            // Values outside the z range are clamped to black or white, because the radius there
            // is zero.
            if (z <= -1) return Colors.Black;
            if (z >= 1) return Colors.White;
            // This inverts z = 2L − 1. The radius must be computed from this L before the 1/1.4
            // power undoes LuminanceCoefficient. For example, z = 0 gives L = 0.5 and M = 0.5, and
            // L then becomes about 0.61.
            double L = 0.5 * z + 0.5;
            double M = 0.5 * Math.Sin(Math.PI * L);
            L = Math.Pow(L, 1.0 / 1.4);

            double H = 0;
            double S = 0;

            // Points on the axis, or a zero radius near the poles, keep hue and saturation at 0,
            // which avoids dividing by M and an undefined Atan2.
            if (Math.Abs(x) >= 0.000001 || Math.Abs(y) >= 0.000001)
            {
                if (M > 0.000001) S = Math.Sqrt(x * x + y * y) / M;
                S = S.Clip(0, 1);

                H = Math.Atan2(y, x) * (180 / Math.PI);
                H = Maths.Wrap(H, 0, 360);
            }

            Color colour = new ColorHSL((float)H, (float)S, (float)L);
            // Lightness alone does not reproduce the luminance, so a bisection search finds the
            // HSL lightness with the target luminance.
            return colour.SetLuminance((float)L, LuminanceMetric.YCbCrGammaAdjusted);
        }

        #endregion

        #endregion
    }
}
