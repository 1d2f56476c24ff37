using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Extensions;
using Eto.Drawing;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Rhino.Geometry;

namespace Grasshopper.Types.Colour
{

    /// <summary>
    /// This class provides methods to convert a colour between various colour spaces.
    /// </summary>
    public static class ColourConversions
    {
        #region definitions
        /// <summary>
        /// X-value for WhitePoint under the D65 standard deliminator
        /// (95.047)
        /// </summary>
        internal const double LabX = 95.047;
        /// <summary>
        /// Y-value for WhitePoint under the D65 standard deliminator
        /// (100.000)
        /// </summary>
        internal const double LabY = 100.000;
        /// <summary>
        /// Z-value for WhitePoint under the D65 standard deliminator
        /// (108.883)
        /// </summary>
        internal const double LabZ = 108.883;
        /// <summary>
        /// X prime value for LabXyz conversion
        /// (1d / 95.047)
        /// </summary>
        internal const double LabXʹ = 1.0d / LabX;
        /// <summary>
        /// Y prime value for LabXyz conversion
        /// (1d / 100d)
        /// </summary>
        internal const double LabYʹ = 1.0d / LabY;
        /// <summary>
        /// Z prime value for LabXyz conversion
        /// (1d / 108.883d)
        /// </summary>
        internal const double LabZʹ = 1.0d / LabZ;
        /// <summary>
        /// Linear shift value for LabXyz conversion
        /// (7.787)
        /// </summary>
        internal const double LabLinear = 7.787;
        /// <summary>
        /// Linear shift value prime for LabXyz conversion
        /// (1d / 7.787)
        /// </summary>
        internal const double LabLinearʹ = 1 / LabLinear;
        /// <summary>
        /// Linear shift value abstract for LabXyz conversion
        /// (16d / 116d)
        /// </summary>
        internal const double LabSixteenth = 16.0d / 116.0d;
        /// <summary>
        /// Threshold value for LabXyz conversion under the LAB standard
        /// (0.008856)
        /// </summary>
        internal const double LabThreshold = 0.008856;

        #endregion

        #region core colour space conversions

        /// <summary>
        /// Convert a linear Rgb triplet to a standard Rgb triplet
        /// </summary>
        /// <param name="r">Red lightness value</param>
        /// <param name="g">Green lightness value</param>
        /// <param name="b">Blue lightness value</param>
        /// <param name="rʹ">Output red standard-rgb lightness value</param>
        /// <param name="gʹ">Output green standard-rgb lightness value</param>
        /// <param name="bʹ">Output blue standard-rgb lightness value</param>
        public static void RgbLinear_RgbStandard(float r, float g, float b, out float rʹ, out float gʹ, out float bʹ)
        {
            float γ(float u)
            {
                // The sRGB encoding is linear below 0.0031308 and a 1/2.4 power curve above it.
                // The two parts meet at 0.0031308 × 12.92 ≈ 0.04045, the threshold used by the
                // inverse. For example, 0.5 encodes to about 0.735.
                if (u <= 0.0031308f) return u * 12.92f;
                return 1.055f * (float)Math.Pow(u, 0.41666666666666669d) - 0.055f;
            }

            rʹ = γ(r);
            gʹ = γ(g);
            bʹ = γ(b);
        }

        /// <summary>
        /// Convert a linear Rgb triplet to a standard Rgb triplet
        /// </summary>
        /// <param name="r">Red lightness value</param>
        /// <param name="g">Green lightness value</param>
        /// <param name="b">Blue lightness value</param>
        /// <param name="rʹ">Output red standard-rgb lightness value</param>
        /// <param name="gʹ">Output green standard-rgb lightness value</param>
        /// <param name="bʹ">Output blue standard-rgb lightness value</param>
        public static void RgbLinear_RgbStandard(double r, double g, double b, out double rʹ, out double gʹ, out double bʹ)
        {
            double γ(double u)
            {
                // This is the same piecewise sRGB encoding as the float version; 0.0031308 maps to
                // 0.04045, where the decoding switches branch.
                if (u <= 0.0031308d) return u * 12.92d;
                return 1.055d * Math.Pow(u, 0.41666666666666669d) - 0.055d;
            }

            rʹ = γ(r);
            gʹ = γ(g);
            bʹ = γ(b);
        }

        /// <summary>
        /// Convert a standard Rgb triplet to a linear Rgb triplet
        /// </summary>
        /// <param name="r">Red lightness value</param>
        /// <param name="g">Green lightness value</param>
        /// <param name="b">Blue lightness value</param>
        /// <param name="rʹ">Output red linear-rgb lightness value</param>
        /// <param name="gʹ">Output green linear-rgb lightness value</param>
        /// <param name="bʹ">Output blue linear-rgb lightness value</param>
        public static void RgbStandard_RgbLinear(float r, float g, float b, out float rʹ, out float gʹ, out float bʹ)
        {
            float γʹ(float u)
            {
                // This inverts the sRGB encoding: below 0.04045 it divides by 12.92, above it
                // applies the 2.4 power. For example, 0.5 decodes to about 0.214.
                if (u <= 0.04045f) return u / 12.92f;
                return (float)Math.Pow((u + 0.055f) / 1.055f, 2.4d);
            }

            rʹ = γʹ(r);
            gʹ = γʹ(g);
            bʹ = γʹ(b);
        }

        /// <summary>
        /// Convert a standard Rgb triplet to a linear Rgb triplet
        /// </summary>
        /// <param name="r">Red lightness value</param>
        /// <param name="g">Green lightness value</param>
        /// <param name="b">Blue lightness value</param>
        /// <param name="rʹ">Output red linear-rgb lightness value</param>
        /// <param name="gʹ">Output green linear-rgb lightness value</param>
        /// <param name="bʹ">Output blue linear-rgb lightness value</param>
        public static void RgbStandard_RgbLinear(double r, double g, double b, out double rʹ, out double gʹ, out double bʹ)
        {
            double γʹ(double u)
            {
                // This inverts the sRGB encoding piecewise, so a value that is encoded and then
                // decoded returns to itself on either branch.
                if (u <= 0.04045d) return u / 12.92d;
                return Math.Pow((u + 0.055d) / 1.055d, 2.4d);
            }

            rʹ = γʹ(r);
            gʹ = γʹ(g);
            bʹ = γʹ(b);
        }

        /// <summary>
        /// Bends a colour mixing curve in linear RGB for the purpose of compensating their way into non-linear Srgb colour mixing, i.e.
        /// What were the original values that would bet the colour were in the same linear curved space as Srgb?
        /// </summary>
        /// <param name="r">Input red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Input green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Input blue  lightness factor 0.0 -> 1.0</param>
        /// <param name="exponent">Exponent with which to bend the colour </param>
        /// <param name="rʹ">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="gʹ">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="bʹ">Output blue  lightness factor 0.0 -> 1.0</param>
        public static void RgbGammaAdjust(float r, float g, float b, double exponent, out float rʹ, out float gʹ, out float bʹ)
        {
            rʹ = (float)Math.Pow(r, exponent);
            gʹ = (float)Math.Pow(g, exponent);
            bʹ = (float)Math.Pow(b, exponent);
        }

        /// <summary>
        /// Bends a colour mixing curve in linear RGB for the purpose of compensating their way into non-linear Srgb colour mixing, i.e.
        /// What were the original values that would bet the colour were in the same linear curved space as Srgb?
        /// </summary>
        /// <param name="r">Input red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Input green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Input blue  lightness factor 0.0 -> 1.0</param>
        /// <param name="exponent">Exponent with which to bend the colour </param>
        /// <param name="rʹ">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="gʹ">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="bʹ">Output blue  lightness factor 0.0 -> 1.0</param>
        public static void RgbGammaAdjust(double r, double g, double b, double exponent, out double rʹ, out double gʹ, out double bʹ)
        {
            rʹ = Math.Pow(r, exponent);
            gʹ = Math.Pow(g, exponent);
            bʹ = Math.Pow(b, exponent);
        }

        /// <summary>
        /// Is the exact inverse of <see cref="RgbGammaAdjust(float,float,float,double,out float ,out float ,out float )"/>;
        /// With these two functions, you can move colours between linear space and curved space
        /// </summary>
        /// <param name="r">Input red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Input green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Input blue  lightness factor 0.0 -> 1.0</param>
        /// <param name="exponent">Exponent with which to bend the colour </param>
        /// <param name="rʹ">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="gʹ">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="bʹ">Output blue  lightness factor 0.0 -> 1.0</param>
        public static void RgbGammaRevert(float r, float g, float b, double exponent, out float rʹ, out float gʹ, out float bʹ)
        {
            // Using the reciprocal exponent undoes RgbGammaAdjust: with exponent 2.2, 0.5 → 0.218
            // → 0.5.
            RgbGammaAdjust(r, g, b, 1.0d / exponent, out rʹ, out gʹ, out bʹ);
        }

        /// <summary>
        /// Is the exact inverse of <see cref="RgbGammaAdjust(double,double,double,double,out double ,out double ,out double )"/>;
        /// With these two functions, you can move colours between linear space and curved space
        /// </summary>
        /// <param name="r">Input red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Input green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Input blue  lightness factor 0.0 -> 1.0</param>
        /// <param name="exponent">Exponent with which to bend the colour </param>
        /// <param name="rʹ">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="gʹ">Output green lightness factor 0.0 -> 1.0</param>
        /// <param name="bʹ">Output blue lightness factor 0.0 -> 1.0</param>
        public static void RgbGammaRevert(double r, double g, double b, double exponent, out double rʹ, out double gʹ, out double bʹ)
        {
            // Using the reciprocal exponent undoes RgbGammaAdjust, for any exponent other than 0.
            RgbGammaAdjust(r, g, b, 1.0d / exponent, out rʹ, out gʹ, out bʹ);
        }

        /// <summary>
        /// Convert a Rgb triplet to a Cmy triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="c">Output cyan value 0.0 -> 1.0</param>
        /// <param name="m">Output magenta value 0.0 -> 1.0</param>
        /// <param name="y">Output yellow value 0.0 -> 1.0</param>
        public static void Rgb_Cmy(float r, float g, float b, out float c, out float m, out float y)
        {
            c = 1.0f - r;
            m = 1.0f - g;
            y = 1.0f - b;
        }

        /// <summary>
        /// Convert a Rgb triplet to a Cmy triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="c">Output cyan value 0.0 -> 1.0</param>
        /// <param name="m">Output magenta value 0.0 -> 1.0</param>
        /// <param name="y">Output yellow value 0.0 -> 1.0</param>
        public static void Rgb_Cmy(double r, double g, double b, out double c, out double m, out double y)
        {
            c = 1.0d - r;
            m = 1.0d - g;
            y = 1.0d - b;
        }

        /// <summary>
        /// Convert a Cmy triplet to a Rgb triplet
        /// </summary>
        /// <param name="c">Cyan value 0.0 -> 1.0</param>
        /// <param name="m">Magenta value 0.0 -> 1.0</param>
        /// <param name="y">Yellow value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Output green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness value 0.0 -> 1.0</param>
        public static void Cmy_Rgb(float c, float m, float y, out float r, out float g, out float b)
        {
            r = 1.0f - c;
            g = 1.0f - m;
            b = 1.0f - y;
        }

        /// <summary>
        /// Convert a Cmy triplet to a Rgb triplet
        /// </summary>
        /// <param name="c">Cyan value 0.0 -> 1.0</param>
        /// <param name="m">Magenta value 0.0 -> 1.0</param>
        /// <param name="y">Yellow value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Output green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness value 0.0 -> 1.0</param>
        public static void Cmy_Rgb(double c, double m, double y, out double r, out double g, out double b)
        {
            r = 1.0d - c;
            g = 1.0d - m;
            b = 1.0d - y;
        }

        /// <summary>
        /// Convert a Rgb triplet to a Cmyk quad
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="c">Output cyan value 0.0 -> 1.0</param>
        /// <param name="m">Output magenta value 0.0 -> 1.0</param>
        /// <param name="y">Output yellow value 0.0 -> 1.0</param>
        /// <param name="k">Output black value 0.0 -> 1.0</param>
        public static void Rgb_Cmyk(float r, float g, float b, out float c, out float m, out float y, out float k)
        {
            Rgb_Cmy(r, g, b, out c, out m, out y);
            // K takes the smallest of C, M and Y. Removing it from each and rescaling by 1/(1 − K)
            // leaves at least one of C, M, Y at 0. For example, rgb (0.5, 0.25, 0) gives cmy (0.5,
            // 0.75, 1), K = 0.5, and cmyk (0, 0.5, 1, 0.5).
            k = Maths.Min(c, m, y);
            // When K reaches 1 (black) the rescale would divide by zero, so black returns K = 1
            // and zero colour.
            if (k >= 1.0f)
            {
                c = 0.0f;
                m = 0.0f;
                y = 0.0f;
                k = 1.0f;
                return;
            }

            if (k > 0.0)
            {
                var nullify_K = 1.0f / (1.0f - k);
                c = (c - k) * nullify_K;
                y = (y - k) * nullify_K;
                m = (m - k) * nullify_K;
            }
        }

        /// <summary>
        /// Convert a Rgb triplet to a Cmyk quad
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="c">Output cyan value 0.0 -> 1.0</param>
        /// <param name="m">Output magenta value 0.0 -> 1.0</param>
        /// <param name="y">Output yellow value 0.0 -> 1.0</param>
        /// <param name="k">Output black value 0.0 -> 1.0</param>
        public static void Rgb_Cmyk(double r, double g, double b, out double c, out double m, out double y, out double k)
        {
            Rgb_Cmy(r, g, b, out c, out m, out y);
            // K takes the smallest of C, M and Y. The branch below handles black, where 1 − K
            // would be zero.
            k = Maths.Min(c, m, y);
            if (k >= 1.0d)
            {
                c = 0.0d;
                m = 0.0d;
                y = 0.0d;
                k = 1.0d;
                return;
            }

            if (k > 0.0)
            {
                var nullify_K = 1.0d / (1.0d - k);
                c = (c - k) * nullify_K;
                y = (y - k) * nullify_K;
                m = (m - k) * nullify_K;
            }
        }

        /// <summary>
        /// Convert a Cmyk triplet to a Rgb triplet
        /// </summary>
        /// <param name="c">Cyan value 0.0 -> 1.0</param>
        /// <param name="m">Magenta value 0.0 -> 1.0</param>
        /// <param name="y">Yellow value 0.0 -> 1.0</param>
        /// <param name="k">Black value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Output green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness value 0.0 -> 1.0</param>
        public static void Cmyk_Rgb(float c, float m, float y, float k, out float r, out float g, out float b)
        {
            // With K at or below 0 this is plain CMY. With K at or above 1 the result is black
            // whatever C, M and Y are.
            if (k <= 0.0f)
            {
                r = 1.0f - c;
                g = 1.0f - m;
                b = 1.0f - y;
                return;
            }

            if (k >= 1.0f)
            {
                r = 0.0f;
                g = 0.0f;
                b = 0.0f;
                return;
            }
            // This undoes the K extraction: c(1 − K) + K. For example, cmyk (0, 0.5, 1, 0.5) gives
            // cmy (0.5, 0.75, 1) and rgb (0.5, 0.25, 0).
            c = c * (1.0f - k) + k;
            y = y * (1.0f - k) + k;
            m = m * (1.0f - k) + k;

            Cmy_Rgb(c, m, y, out r, out g, out b);
        }

        /// <summary>
        /// Convert a Cmyk triplet to a Rgb triplet
        /// </summary>
        /// <param name="c">Cyan value 0.0 -> 1.0</param>
        /// <param name="m">Magenta value 0.0 -> 1.0</param>
        /// <param name="y">Yellow value 0.0 -> 1.0</param>
        /// <param name="k">Key value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Output green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness value 0.0 -> 1.0</param>
        public static void Cmyk_Rgb(double c, double m, double y, double k, out double r, out double g, out double b)
        {
            if (k <= 0.0d)
            {
                r = 1.0d - c;
                g = 1.0d - m;
                b = 1.0d - y;
                return;
            }

            if (k >= 1.0d)
            {
                r = 0.0d;
                g = 0.0d;
                b = 0.0d;
                return;
            }
            c = c * (1.0d - k) + k;
            y = y * (1.0d - k) + k;
            m = m * (1.0d - k) + k;

            Cmy_Rgb(c, m, y, out r, out g, out b);
        }

        /// <summary>
        /// Convert a Rgb triplet to a Xyz triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="x">Output X value 0.0 -> 100.0</param>
        /// <param name="y">Output Y value 0.0 -> 100.0</param>
        /// <param name="z">Output Z value 0.0 -> 100.0</param>
        public static void Rgb_Xyz(float r, float g, float b, out float x, out float y, out float z)
        {
            // The input is sRGB-encoded and is decoded to linear light first, because the matrix
            // below applies only to linear values.
            RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
            // Scaling by 100 puts the output on the 0–100 scale, so white (1, 1, 1) gives about
            // (95.05, 100, 108.9), the D65 white point.
            r *= 100f;
            b *= 100f;
            g *= 100f;

            // Observer= 2°, Illuminant= D65
            x = r * 0.4124f + g * 0.3576f + b * 0.1805f;
            y = r * 0.2126f + g * 0.7152f + b * 0.0722f;
            z = r * 0.0193f + g * 0.1192f + b * 0.9505f;
        }

        /// <summary>
        /// Convert a Rgb triplet to a Xyz triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="x">Output X value 0.0 -> 100.0</param>
        /// <param name="y">Output Y value 0.0 -> 100.0</param>
        /// <param name="z">Output Z value 0.0 -> 100.0</param>
        public static void Rgb_Xyz(double r, double g, double b, out double x, out double y, out double z)
        {
            RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
            // LabY is 100, so this is the same 0–100 scale as the float version.
            r *= ColourConversions.LabY;
            b *= ColourConversions.LabY;
            g *= ColourConversions.LabY;

            // Observer= 2°, Illuminant= D65
            x = r * 0.4124d + g * 0.3576d + b * 0.1805d;
            y = r * 0.2126d + g * 0.7152d + b * 0.0722d;
            z = r * 0.0193d + g * 0.1192d + b * 0.9505d;
        }


        /// <summary>
        /// Convert an Xyz triplet to an Rgb triplet
        /// </summary>
        /// <param name="x">Red lightness value 0.0 -> 100.0</param>
        /// <param name="y">Green lightness value 0.0 -> 100.0</param>
        /// <param name="z">Blue lightness value 0.0 -> 100.0</param>
        /// <param name="r">Output X value 0.0 -> 1.0</param>
        /// <param name="g">Output Y value 0.0 -> 1.0</param>
        /// <param name="b">Output Z value 0.0 -> 1.0</param>
        public static void Xyz_Rgb(float x, float y, float z, out float r, out float g, out float b)
        {
            // This returns to the 0–1 scale before the inverse matrix. Out-of-gamut colours can
            // come back below 0 or above 1 and are not clipped here.
            x *= 0.01f;
            y *= 0.01f;
            z *= 0.01f;

            r = x * 3.2404542f + y * -1.5371385f + z * -0.4985314f;
            g = x * -0.9692660f + y * 1.8760108f + z * 0.0415560f;
            b = x * 0.0556434f + y * -0.2040259f + z * 1.0572252f;

            RgbLinear_RgbStandard(r, g, b, out r, out g, out b);
        }

        /// <summary>
        /// Convert an Xyz triplet to an Rgb triplet
        /// </summary>
        /// <param name="x">Red lightness value 0.0 -> 100.0</param>
        /// <param name="y">Green lightness value 0.0 -> 100.0</param>
        /// <param name="z">Blue lightness value 0.0 -> 100.0</param>
        /// <param name="r">Output X value 0.0 -> 1.0</param>
        /// <param name="g">Output Y value 0.0 -> 1.0</param>
        /// <param name="b">Output Z value 0.0 -> 1.0</param>
        public static void Xyz_Rgb(double x, double y, double z, out double r, out double g, out double b)
        {
            // LabYʹ is 1/100, the inverse of the scaling in Rgb_Xyz.
            x *= ColourConversions.LabYʹ;
            y *= ColourConversions.LabYʹ;
            z *= ColourConversions.LabYʹ;

            r = x * 3.2404542d + y * -1.5371385d + z * -0.4985314d;
            g = x * -0.9692660d + y * 1.8760108d + z * 0.0415560d;
            b = x * 0.0556434d + y * -0.2040259d + z * 1.0572252d;

            RgbLinear_RgbStandard(r, g, b, out r, out g, out b);
        }


        /// <summary>
        /// Convert an Xyz triplet to a Laboratory triplet
        /// </summary>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        /// <param name="l">Output Lightness value 0.0 -> 100.0</param>
        /// <param name="a">Output A value -100.0 -> 100.0</param>
        /// <param name="b">Output B value -100.0 -> 100.0</param>
        public static void Xyz_Lab(float x, float y, float z, out float l, out float a, out float b)
        {
            // Dividing by the D65 white point makes white come out as L = 100, a = 0, b = 0.
            x *= (float)ColourConversions.LabXʹ;
            y *= (float)ColourConversions.LabYʹ;
            z *= (float)ColourConversions.LabZʹ;

            // Above the threshold the cube root is used; below it a straight line that meets the
            // cube root at the threshold: 7.787 × 0.008856 + 16/116 ≈ 0.2069 ≈ ∛0.008856. This
            // keeps the curve continuous near black.
            if (x > ColourConversions.LabThreshold)
                x = (float)Math.Pow(x, 1.0f / 3.0f);
            else
                x = (float)ColourConversions.LabLinear * x + (float)ColourConversions.LabSixteenth;

            if (y > ColourConversions.LabThreshold)
                y = (float)Math.Pow(y, 1.0f / 3.0f);
            else
                y = (float)ColourConversions.LabLinear * y + (float)ColourConversions.LabSixteenth;

            if (z > ColourConversions.LabThreshold)
                z = (float)Math.Pow(z, 1.0f / 3.0f);
            else
                z = (float)ColourConversions.LabLinear * z + (float)ColourConversions.LabSixteenth;

            // For Y = 100 the curve gives y = 1, so L = 116 − 16 = 100.
            l = 116f * y - 16f;
            a = 500f * (x - y);
            b = 200f * (y - z);
        }

        /// <summary>
        /// Convert an Xyz triplet to a Laboratory triplet
        /// </summary>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        /// <param name="l">Output Lightness value 0.0 -> 100.0</param>
        /// <param name="a">Output A value -100.0 -> 100.0</param>
        /// <param name="b">Output B value -100.0 -> 100.0</param>
        public static void Xyz_Lab(double x, double y, double z, out double l, out double a, out double b)
        {
            x *= ColourConversions.LabXʹ;
            y *= ColourConversions.LabYʹ;
            z *= ColourConversions.LabZʹ;

            // This is the same piecewise curve as the float version: cube root above the
            // threshold, the matching line below it.
            if (x > ColourConversions.LabThreshold)
                x = Math.Pow(x, 1.0d / 3.0d);
            else
                x = ColourConversions.LabLinear * x + ColourConversions.LabSixteenth;

            if (y > ColourConversions.LabThreshold)
                y = Math.Pow(y, 1.0d / 3.0d);
            else
                y = ColourConversions.LabLinear * y + ColourConversions.LabSixteenth;

            if (z > ColourConversions.LabThreshold)
                z = Math.Pow(z, 1.0d / 3.0d);
            else
                z = ColourConversions.LabLinear * z + ColourConversions.LabSixteenth;

            l = 116.0d * y - 16.0d;
            a = 500.0d * (x - y);
            b = 200.0d * (y - z);
        }


        /// <summary>
        /// Convert an Lab triplet to a Laboratory Xyz triplet
        /// </summary>
        /// <param name="l">Output Lightness value 0.0 -> 100.0</param>
        /// <param name="a">Output A value -100.0 -> 100.0</param>
        /// <param name="b">Output B value -100.0 -> 100.0</param>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        public static void Lab_Xyz(float l, float a, float b, out float x, out float y, out float z)
        {
            // This undoes the final step of Xyz_Lab to get the curved x, y and z before they are
            // returned to linear.
            y = (l + 16f) / 116f;
            x = a / 500f + y;
            z = y - b / 200f;

            float _x3 = x * x * x;
            float _y3 = y * y * y;
            float _z3 = z * z * z;

            // Cubing is compared with the threshold on the linear side, mirroring the forward
            // test, and the straight segment is inverted below it.
            if (_y3 > ColourConversions.LabThreshold)
                y = _y3;
            else
                y = (float)(y - ColourConversions.LabSixteenth) * (float)ColourConversions.LabLinearʹ;

            if (_x3 > ColourConversions.LabThreshold)
                x = _x3;
            else
                x = (float)(x - ColourConversions.LabSixteenth) * (float)ColourConversions.LabLinearʹ;

            if (_z3 > ColourConversions.LabThreshold)
                z = _z3;
            else
                z = (float)(z - ColourConversions.LabSixteenth) * (float)ColourConversions.LabLinearʹ;

            x = x * (float)ColourConversions.LabX;
            y = y * (float)ColourConversions.LabY;
            z = z * (float)ColourConversions.LabZ;
        }

        /// <summary>
        /// Convert an Lab triplet to a Laboratory Xyz triplet
        /// </summary>
        /// <param name="l">Output Lightness value 0.0 -> 100.0</param>
        /// <param name="a">Output A value -100.0 -> 100.0</param>
        /// <param name="b">Output B value -100.0 -> 100.0</param>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        public static void Lab_Xyz(double l, double a, double b, out double x, out double y, out double z)
        {
            y = (l + 16.0d) / 116.0d;
            x = a / 500.0d + y;
            z = y - b / 200.0d;

            var _x3 = x * x * x;
            var _y3 = y * y * y;
            var _z3 = z * z * z;

            // The branch is chosen from the cubed value, so the forward and inverse use the same
            // split point.
            if (_y3 > ColourConversions.LabThreshold)
                y = _y3;
            else
                y = (y - ColourConversions.LabSixteenth) * ColourConversions.LabLinearʹ;

            if (_x3 > ColourConversions.LabThreshold)
                x = _x3;
            else
                x = (x - ColourConversions.LabSixteenth) * ColourConversions.LabLinearʹ;

            if (_z3 > ColourConversions.LabThreshold)
                z = _z3;
            else
                z = (z - ColourConversions.LabSixteenth) * ColourConversions.LabLinearʹ;

            // Multiplying by the D65 white point restores the 0–100 scale.
            x = x * ColourConversions.LabX;
            y = y * ColourConversions.LabY;
            z = z * ColourConversions.LabZ;
        }


        /// <summary>
        /// Convert an Xyz triplet to a Yxy triplet
        /// </summary>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        /// <param name="Y">Output big Y value 0.0 -> 100.0</param>
        /// <param name="Yx">Output Yx value 0.0 -> 1.0</param>
        /// <param name="Yy">Output Yy value 0.0 -> 1.0</param>
        public static void Xyz_Yxy(float x, float y, float z, out float Y, out float Yx, out float Yy)
        {
            // X = (Yx) / (Yy)
            // Y = Y
            // Z = (1 - Yx - Yy) * (Y / Yy)
            Y = y;
            // Chromaticity is each component over the sum. For example, the D65 white (95.047,
            // 100, 108.883) gives x ≈ 0.3127, y ≈ 0.3290.
            var delta = x + y + z;
            // With a zero sum, chromaticity is reported as (0, 0) instead of dividing by zero; Y
            // is still returned.
            if (Math.Abs(delta) <= 0f)
            {
                Yx = 0f;
                Yy = 0f;
                return;
            }

            Yx = x / delta;
            Yy = y / delta;
        }

        /// <summary>
        /// Convert an Xyz triplet to a Yxy triplet
        /// </summary>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        /// <param name="Y">Output big Y value 0.0 -> 100.0</param>
        /// <param name="Yx">Output Yx value 0.0 -> 1.0</param>
        /// <param name="Yy">Output Yy value 0.0 -> 1.0</param>
        public static void Xyz_Yxy(double x, double y, double z, out double Y, out double Yx, out double Yy)
        {
            // X = (Yx) / (Yy)
            // Y = Y
            // Z = (1 - Yx - Yy) * (Y / Yy)
            Y = y;
            var delta = x + y + z;
            // A near-zero sum is treated as black, reporting chromaticity (0, 0).
            if (Math.Abs(delta) < 1e-64d)
            {
                Yx = 0d;
                Yy = 0d;
                return;
            }

            Yx = x / delta;
            Yy = y / delta;
        }


        /// <summary>
        /// Convert a Yxy triplet to Xyz triplet
        /// </summary>
        /// <param name="Y">Output big Y value 0.0 -> 100.0</param>
        /// <param name="Yx">Output Yx value 0.0 -> 1.0</param>
        /// <param name="Yy">Output Yy value 0.0 -> 1.0</param>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        public static void Yxy_Xyz(float Y, float Yx, float Yy, out float x, out float y, out float z)
        {
            // Chromaticity y is kept at least 0.0001 because it divides Y below.
            Yy = Yy.Clip(0.0001f, 1.0f);
            // Zero luminance returns black directly, whatever the chromaticity.
            if (Y.Equals(0.0f))
            {
                x = 0.0f;
                y = 0.0f;
                z = 0.0f;
                return;
            }

            // X = (Yx) / (Yy)
            // Y = Y
            // Z = (1 - Yx - Yy) * (Y / Yy)

            var Y_over_Yy = Y / Yy;
            y = Y;
            x = Y_over_Yy * Yx;
            z = Y_over_Yy * (1.0f - Yx - Yy);
        }

        /// <summary>
        /// Convert a Yxy triplet to Xyz triplet
        /// </summary>
        /// <param name="Y">Output big Y value 0.0 -> 100.0</param>
        /// <param name="Yx">Output Yx value 0.0 -> 1.0</param>
        /// <param name="Yy">Output Yy value 0.0 -> 1.0</param>
        /// <param name="x">X value 0.0 -> 100.0</param>
        /// <param name="y">Y value 0.0 -> 100.0</param>
        /// <param name="z">Z value 0.0 -> 100.0</param>
        public static void Yxy_Xyz(double Y, double Yx, double Yy, out double x, out double y, out double z)
        {
            // Clipping y to at least 0.0001 keeps Y/y finite.
            Yy = Yy.Clip(0.0001d, 1.0d);
            if (Y.Equals(0.0d))
            {
                x = 0.0d;
                y = 0.0d;
                z = 0.0d;
                return;
            }

            // X = (Yx) / (Yy)
            // Y = Y
            // Z = (1 - Yx - Yy) * (Y / Yy)

            var Y_over_Yy = Y / Yy;
            y = Y;
            x = Y_over_Yy * Yx;
            z = Y_over_Yy * (1.0d - Yx - Yy);
        }

        /// <summary>
        /// Get the hue of an Rgb triplet.
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <returns>Hue value 0 -> 360</returns>
        public static float Rgb_Hue(float r, float g, float b)
        {
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;

            return Rgb_Hue(r, g, b, _Max, delta);
        }

        /// <summary>
        /// Get the hue of an Rgb triplet.
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="max">_Max of r,g,b</param>
        /// <param name="delta">_Max - _Min</param>
        /// <returns>Hue value 0 -> 360</returns>
        internal static float Rgb_Hue(float r, float g, float b, float max, float delta)
        {
            // Greys have no hue and report 0.
            if (delta.Equals(0.0f))
                return 0.0f;

            float hue;
            var deltaInverse = 1.0f / (delta);
            // Each channel's distance from the maximum is scaled into a sixth of the circle. For
            // example, rgb (1, 0.5, 0) gives delB − delG = 0.667 − 0.583 = 0.083, which is 30°.
            float delR = (((max - r) * (1.0f / 6.0f)) + (0.5f * delta)) * deltaInverse;
            float delG = (((max - g) * (1.0f / 6.0f)) + (0.5f * delta)) * deltaInverse;
            float delB = (((max - b) * (1.0f / 6.0f)) + (0.5f * delta)) * deltaInverse;

            // When two channels share the maximum, red wins over green and green over blue, so
            // pure yellow is computed in the red sector.
            if (r.Equals(max))
                hue = delB - delG;
            else if (g.Equals(max))
                hue = (1.0f / 3.0f) + delR - delB;
            else // if (b == _Max)
                hue = (2.0f / 3.0f) + delG - delR;

            // Set into [0,1].
            hue = Maths.Wrap(hue, 0.0f, 1.0f);
            hue *= 360.0f;

            return hue;
        }

        /// <summary>
        /// Get the hue of an Rgb triplet.
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <returns>Hue value 0 -> 360</returns>
        public static double Rgb_Hue(double r, double g, double b)
        {
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;

            return Rgb_Hue(r, g, b, _Max, delta);
        }

        /// <summary>
        /// Get the hue of an Rgb triplet.
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="max">_Max of r,g,b</param>
        /// <param name="delta">_Max - _Min</param>
        /// <returns>Hue value 0 -> 360</returns>
        internal static double Rgb_Hue(double r, double g, double b, double max, double delta)
        {
            if (delta.Equals(0.0d))
                return 0.0d;


            double hue;
            var deltaInverse = 1.0d / (delta);
            // This uses the same sixth-of-circle weights as the float version; rgb (1, 0.5, 0)
            // gives 30°.
            double delR = (((max - r) * (1.0d / 6.0d)) + (0.5d * delta)) * deltaInverse;
            double delG = (((max - g) * (1.0d / 6.0d)) + (0.5d * delta)) * deltaInverse;
            double delB = (((max - b) * (1.0d / 6.0d)) + (0.5d * delta)) * deltaInverse;

            if (r.Equals(max))
                hue = delB - delG;
            else if (g.Equals(max))
                hue = (1.0d / 3.0d) + delR - delB;
            else // if (b == _Max)
                hue = (2.0d / 3.0d) + delG - delR;


            // Set into [0,1].
            hue = Maths.Wrap(hue, 0.0d, 1.0d);
            hue *= 360.0d;

            return hue;
        }


        /// <summary>
        /// Convert an Rgb triplet to a Hsv triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="h">Output hue value 0.0 -> 360.0</param>
        /// <param name="s">Output saturation value 0.0 -> 1.0</param>
        /// <param name="v">Output value value 0.0 -> 1.0</param>
        public static void Rgb_Hsv(float r, float g, float b, out float h, out float s, out float v)
        {
            // Given an rgb, with each of r,g,b in [0,1], convert to hsv arrPoints.H is in degrees, [0-360],
            // S and V are in [0,1].
            //
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;
            // Value is the largest channel; greys return here with hue and saturation 0.
            v = _Max;
            if (delta.Equals(0f))
            {
                h = 0f;
                s = 0f;
                return;
            }


            // For example, rgb (1, 0.5, 0) gives s = 1 and v = 1; rgb (0.5, 0.25, 0) gives s = 1
            // and v = 0.5.
            s = delta / _Max; // Turns lightness into saturation
            h = Rgb_Hue(r, g, b, _Max, delta);
        }

        /// <summary>
        /// Convert an Rgb triplet to a Hsv triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="h">Output hue value 0.0 -> 360.0</param>
        /// <param name="s">Output saturation value 0.0 -> 1.0</param>
        /// <param name="v">Output value value 0.0 -> 1.0</param>
        public static void Rgb_Hsv(double r, double g, double b, out double h, out double s, out double v)
        {
            // Given an rgb, with each of r,g,b in [0,1], convert to hsv arrPoints.H is in degrees, [0-360],
            // S and V are in [0,1].
            //
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;
            v = _Max;
            if (delta.Equals(0d))
            {
                h = 0d;
                s = 0d;
                return;
            }


            s = delta / _Max; // Turns lightness into saturation
            h = Rgb_Hue(r, g, b, _Max, delta);
        }


        /// <summary>
        /// Convert an Hsv triplet to Rgb triplet
        /// </summary>
        /// <param name="hue">Hue value 0.0 -> 360.0</param>
        /// <param name="sat">Saturation value 0.0 -> 1.0</param>
        /// <param name="val">Value value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsv_Rgb(float hue, float sat, float val, out float r, out float g, out float b)
        {
            // Given an hsv, in [0,1] convert to rgb in [0,1].
            if (sat.Equals(0f))
            {
                r = val; // Achromatic case, set rgb to V.
                g = val;
                b = val;
                return;
            }

            // extract hue-wise rgb value from weighted combination.
            hue /= 60f; // arr now in [0,6], degrees now a pointer to a pair
            // Wrapping lets hues outside 0–360 work: −30° becomes sector 5.5 (330°).
            hue = Maths.Wrap(hue, 0f, 6f);
            int i = (int)hue; // integer part of arr, bracketing a pair

            // We define a  Points.Z  Points.arr,  and  Points.H  forms components to compute arrPoints.R,G,B.  These are with respect to the
            // most recent hue extremity.  They are functions of s (saturation) and v (value).
            var tmpZ = val * (1f - sat);
            // These are the falling and rising ramps inside the sector. For example, hue 30°, s =
            // 1, v = 1 gives sector 0 with fraction 0.5, so rgb is (1, 0.5, 0).
            var tmpH = val * (1f - sat * (hue - i));
            var delta = val * (1f - sat * (1f - (hue - i)));

            switch (i)
            {
                case 0:
                    r = val;
                    g = delta;
                    b = tmpZ;
                    break;
                case 1:
                    r = tmpH;
                    g = val;
                    b = tmpZ;
                    break;
                case 2:
                    r = tmpZ;
                    g = val;
                    b = delta;
                    break;
                case 3:
                    r = tmpZ;
                    g = tmpH;
                    b = val;
                    break;
                case 4:
                    r = delta;
                    g = tmpZ;
                    b = val;
                    break;
                // The default branch covers sector 5 and any index the cast could give at the top
                // of the range.
                default:
                    r = val;
                    g = tmpZ;
                    b = tmpH;
                    break;
            }
        }

        /// <summary>
        /// Convert an Hsv triplet to Rgb triplet
        /// </summary>
        /// <param name="hue">Hue value 0.0 -> 360.0</param>
        /// <param name="sat">Saturation value 0.0 -> 1.0</param>
        /// <param name="val">Value value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsv_Rgb(double hue, double sat, double val, out double r, out double g, out double b)
        {
            // Given an hsv, in [0,1] convert to rgb in [0,1].
            if (sat.Equals(0d))
            {
                r = val; // Achromatic case, set rgb to V.
                g = val;
                b = val;
                return;
            }

            // extract hue-wise rgb value from weighted combination.
            hue /= 60d; // arr now in [0,6], degrees now a pointer to a pair
            hue = Maths.Wrap(hue, 0.0d, 6.0d);
            // An exact 6 after wrapping is folded back to 0, so the sector index always stays
            // within 0–5.
            if (hue.Equals(6.0d))
            {
                hue = 0.0d;
            }
            int i = (int)hue; // integer part of arr, bracketing a pair

            // We define a  Points.Z  Points.arr,  and  Points.H  forms components to compute arrPoints.R,G,B.  These are with respect to the
            // most recent hue pole.  They are functions of s (saturation) and v (value).
            var tmpZ = val * (1.0d - sat);
            var tmpH = val * (1.0d - sat * (hue - i));
            var delta = val * (1.0d - sat * (1.0d - (hue - i)));


            switch (i)
            {
                case 0:
                    r = val;
                    g = delta;
                    b = tmpZ;
                    break;
                case 1:
                    r = tmpH;
                    g = val;
                    b = tmpZ;
                    break;
                case 2:
                    r = tmpZ;
                    g = val;
                    b = delta;
                    break;
                case 3:
                    r = tmpZ;
                    g = tmpH;
                    b = val;
                    break;
                case 4:
                    r = delta;
                    g = tmpZ;
                    b = val;
                    break;
                default:
                    r = val;
                    g = tmpZ;
                    b = tmpH;
                    break;
            }
        }


        /// <summary>
        /// Convert an Rgb triplet to a Hsl triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="h">Output hue value 0.0 -> 360.0</param>
        /// <param name="s">Output saturation value 0.0 -> 1.0</param>
        /// <param name="l">Output lightness value 0.0 -> 1.0</param>
        public static void Rgb_Hsl(float r, float g, float b, out float h, out float s, out float l)
        {
            // Given an rgb, with each of r,g,b in [0,1], convert to hsv arrPoints.H is in degrees, [0-360],
            // S and V are in [0,1].
            //
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;

            // calculate lightness
            l = (0.5f) * (_Min + _Max);

            // Greys return with hue and saturation 0; they are also the case where the saturation
            // denominator could reach zero at l = 0 or l = 1.
            if (delta.Equals(0f))
            {
                h = 0f;
                s = 0f;
                return;
            }


            // calculate hue
            s = delta / (1 - Math.Abs(2 * l - 1)); // Turns lightness into saturation
            h = Rgb_Hue(r, g, b, _Max, delta);
        }

        /// <summary>
        /// Convert an Rgb triplet to a Hsl triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="h">Output hue value 0.0 -> 360.0</param>
        /// <param name="s">Output saturation value 0.0 -> 1.0</param>
        /// <param name="l">Output lightness value 0.0 -> 1.0</param>
        public static void Rgb_Hsl(double r, double g, double b, out double h, out double s, out double l)
        {
            // Given an rgb, with each of r,g,b in [0,1], convert to hsv arrPoints.H is in degrees, [0-360],
            // S and V are in [0,1].
            //
            var _Min = Maths.Min(r, g, b);
            var _Max = Maths.Max(r, g, b);
            var delta = _Max - _Min;

            // calculate lightness
            l = (0.5d) * (_Min + _Max);

            if (delta.Equals(0d))
            {
                h = 0d;
                s = 0d;
                return;
            }


            // calculate hue
            s = delta / (1 - Math.Abs(2 * l - 1)); // Turns lightness into saturation
            h = Rgb_Hue(r, g, b, _Max, delta);
        }


        /// <summary>
        /// Convert an Hsl triplet to Rgb triplet
        /// </summary>
        /// <param name="h">Hue value 0.0 -> 360.0</param>
        /// <param name="s">Saturation value 0.0 -> 1.0</param>
        /// <param name="l">lightness value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsl_Rgb(float h, float s, float l, out float r, out float g, out float b)
        {
            if (s.Equals(0f))
            {
                r = l;
                g = l;
                b = l;
                return;
            }

            // Wrap h in [0,360)...
            h = Maths.Wrap(h, 0, 360f);

            // Calculate parameters...
            float c = (1 - Math.Abs(2 * l - 1)) * s;
            var x = c * (1 - Math.Abs(h / 60f % 2 - 1)); // 0<=(h % 2)<=2, so followingly x in [0,c]
            var m = l - 0.5f * c;

            // Assign colour
            if (h < 60f)
            {
                r = c;
                g = x;
                b = 0f;
            }
            else if (h < 120f)
            {
                r = x;
                g = c;
                b = 0f;
            }
            else if (h < 180f)
            {
                r = 0f;
                g = c;
                b = x;
            }
            else if (h < 240f)
            {
                r = 0f;
                g = x;
                b = c;
            }
            else if (h < 300f)
            {
                r = x;
                g = 0f;
                b = c;
            }
            else
            {
                r = c;
                g = 0f;
                b = x;
            }

            // Offset by bias...
            r = Maths.Clip(r + m, 0f, 1f);
            g = Maths.Clip(g + m, 0f, 1f);
            b = Maths.Clip(b + m, 0f, 1f);
        }

        /// <summary>
        /// Convert an Hsl triplet to Rgb triplet
        /// </summary>
        /// <param name="h">Hue value 0.0 -> 360.0</param>
        /// <param name="s">Saturation value 0.0 -> 1.0</param>
        /// <param name="l">lightness value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsl_Rgb(double h, double s, double l, out double r, out double g, out double b)
        {
            if (s.Equals(0d))
            {
                r = l;
                g = l;
                b = l;
                return;
            }

            // Wrap h in [0,360)...
            h = Maths.Wrap(h, 0, 360d);

            // Calculate parameters...
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            var x = c * (1 - Math.Abs(h / 60d % 2 - 1)); // 0<=(h % 2)<=2, so followingly x in [0,c]
            var m = l - 0.5d * c;

            // Assign colour
            if (h < 60d)
            {
                r = c;
                g = x;
                b = 0d;
            }
            else if (h < 120d)
            {
                r = x;
                g = c;
                b = 0d;
            }
            else if (h < 180d)
            {
                r = 0d;
                g = c;
                b = x;
            }
            else if (h < 240d)
            {
                r = 0d;
                g = x;
                b = c;
            }
            else if (h < 300d)
            {
                r = x;
                g = 0d;
                b = c;
            }
            else
            {
                r = c;
                g = 0d;
                b = x;
            }

            // Offset by bias...
            r = Maths.Clip(r + m, 0d, 1d);
            g = Maths.Clip(g + m, 0d, 1d);
            b = Maths.Clip(b + m, 0d, 1d);
        }

        /// <summary>
        /// Convert an Rgb triplet to a Hsp triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="hue">Output hue value 0.0 -> 360.0</param>
        /// <param name="sat">Output saturation value 0.0 -> 1.0</param>
        /// <param name="lum">Output lightness value 0.0 -> 1.0</param>
        public static void Rgb_Hsp(float r, float g, float b, out float hue, out float sat, out float lum)
        {
            // convert to hsl (hsv)
            Rgb_Hsl(r, g, b, out float h, out sat, out float v);

            // move from the traditional (pure-hue-based) hue, to the luminance-corrected hue for percieved lightness values
            hue = ToAdjustedHue(h);

            // we can get the lightness value from a modified form of luminance;
            lum = new Eto.Drawing.Color(r, g, b).GetLuminance(Grasshopper.Extensions.LuminanceMetric.YCbCrGammaAdjusted);
        }

        /// <summary>
        /// Convert an Rgb triplet to a Hsp triplet
        /// </summary>
        /// <param name="r">Red lightness value 0.0 -> 1.0</param>
        /// <param name="g">Green lightness value 0.0 -> 1.0</param>
        /// <param name="b">Blue lightness value 0.0 -> 1.0</param>
        /// <param name="hue">Output hue value 0.0 -> 360.0</param>
        /// <param name="sat">Output saturation value 0.0 -> 1.0</param>
        /// <param name="lum">Output lightness value 0.0 -> 1.0</param>
        public static void Rgb_Hsp(double r, double g, double b, out double hue, out double sat, out double lum)
        {
            // convert to hsl (hsv)
            Rgb_Hsl(r, g, b, out double h, out sat, out double v);

            // move from the traditional (pure-hue-based) hue, to the luminance-corrected hue for percieved lightness values
            hue = ToAdjustedHue(h);

            // we can get the lightness value from a modified form of luminance;
            lum = new Eto.Drawing.Color((float)r, (float)g, (float)b).GetLuminance(Grasshopper.Extensions.LuminanceMetric.YCbCrGammaAdjusted);
        }


        /// <summary>
        /// Convert an Hsp triplet to Rgb triplet
        /// </summary>
        /// <param name="hue">Hue value 0.0 -> 360.0</param>
        /// <param name="sat">Saturation value 0.0 -> 1.0</param>
        /// <param name="lum">lightness value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsp_Rgb(float hue, float sat, float lum, out float r, out float g, out float b)
        {
            // convert to traditional hsl hue
            hue = ToTraditionalHue(hue);

            // go to hsl in the usual way, then correct the hsl value to percive lightness
            var raw_rgb = (Eto.Drawing.Color)new Eto.Drawing.ColorHSL(hue, sat, lum).SetLuminance(lum, Grasshopper.Extensions.LuminanceMetric.YCbCrGammaAdjusted);
            // The result is clipped because setting the luminance can push channels outside 0–1.
            r = raw_rgb.R.Clip(0f, 1f);
            g = raw_rgb.G.Clip(0f, 1f);
            b = raw_rgb.B.Clip(0f, 1f);
        }

        /// <summary>
        /// Convert an Hsp triplet to Rgb triplet
        /// </summary>
        /// <param name="hue">Hue value 0.0 -> 360.0</param>
        /// <param name="sat">Saturation value 0.0 -> 1.0</param>
        /// <param name="lum">lightness value 0.0 -> 1.0</param>
        /// <param name="r">Output red lightness factor 0.0 -> 1.0</param>
        /// <param name="g">Output green  lightness factor 0.0 -> 1.0</param>
        /// <param name="b">Output blue lightness factor 0.0 -> 1.0</param>
        public static void Hsp_Rgb(double hue, double sat, double lum, out double r, out double g, out double b)
        {
            // convert to traditional hsl hue
            hue = ToTraditionalHue(hue);

            // go to hsl in the usual way, then correct the hsl value to percive lightness
            var raw_rgb = (Eto.Drawing.Color)new Eto.Drawing.ColorHSL((float)hue, (float)sat, (float)lum).SetLuminance((float)lum, Grasshopper.Extensions.LuminanceMetric.YCbCrGammaAdjusted);
            r = raw_rgb.R.Clip(0f, 1f);
            g = raw_rgb.G.Clip(0f, 1f);
            b = raw_rgb.B.Clip(0f, 1f);
        }

        /// <summary>
        /// Take a traditional Hsv/hsl/Hsb hue and compute the percieved 'true' hue in hsp form;
        /// </summary>
        /// <param name="hsvHue"></param>
        /// <returns></returns>
        public static float ToAdjustedHue(float hsvHue)
        {
            return (float)ToAdjustedHue((double)hsvHue);
        }

        /// <summary>
        /// Take a traditional Hsv/hsl/Hsb hue and compute the percieved 'true' hue in hsp form;
        /// </summary>
        /// <param name="hsvHue"></param>
        /// <returns></returns>
        public static double ToAdjustedHue(double hsvHue)
        {
            // simply look up the value in a runtime built map;
            return 360 * HspToHsvHueMap().Y(hsvHue / 360.0d);
        }

        /// <summary>
        /// Take a perceptually luminance-correct Hsp hue and compute the 'raw' hue that exhibits it
        /// </summary>
        /// <param name="hspHue"></param>
        /// <returns></returns>
        public static float ToTraditionalHue(float hspHue)
        {
            return (float)ToTraditionalHue((double)hspHue);
        }

        /// <summary>
        /// Take a perceptually luminance-correct Hsp hue and compute the 'raw' hue that exhibits it
        /// </summary>
        /// <param name="hspHue"></param>
        /// <returns></returns>
        public static double ToTraditionalHue(double hspHue)
        {
            // simply look up the value in a runtime built map;
            return 360 * HsvToHspHueMap().Y(hspHue / 360.0d);
        }

        /// <summary>
        /// Create a list of hue values that form a basis curve form the nullariness of a cycle (i.e. the 'raw' mapping) and the haptic importance of a colour.
        /// </summary>
        /// <returns></returns>
        private static Point2d[] HspSamples()
        {
            // Both columns run from 0 to 1 and rise steadily, with the endpoints fixed at (0, 0)
            // and (1, 1). This keeps hue 0 and hue 360 fixed under both lookups and lets the table
            // be inverted by swapping its axes.
            return new Point2d[] {
                new Point2d(0d,     0d),
                new Point2d(0.005d, 0.00593665d),
                new Point2d(0.01d,  0.01174886d),
                new Point2d(0.015d, 0.01743995d),
                new Point2d(0.02d,  0.02301316d),
                new Point2d(0.025d, 0.0284717d),
                new Point2d(0.03d,  0.03381868d),
                new Point2d(0.035d, 0.03905719d),
                new Point2d(0.04d,  0.04419027d),
                new Point2d(0.045d, 0.0492209d),
                new Point2d(0.05d,  0.05415207d),
                new Point2d(0.055d, 0.05898668d),
                new Point2d(0.06d,  0.06372767d),
                new Point2d(0.065d, 0.06837793d),
                new Point2d(0.07d,  0.07294035d),
                new Point2d(0.075d, 0.07741782d),
                new Point2d(0.08d,  0.08181323d),
                new Point2d(0.085d, 0.08612949d),
                new Point2d(0.09d,  0.09036953d),
                new Point2d(0.095d, 0.09453629d),
                new Point2d(0.1d,   0.09863279d),
                new Point2d(0.105d, 0.10266206d),
                new Point2d(0.11d,  0.10662721d),
                new Point2d(0.115d, 0.1105314d),
                new Point2d(0.12d,  0.11437791d),
                new Point2d(0.125d, 0.11817008d),
                new Point2d(0.13d,  0.12191139d),
                new Point2d(0.135d, 0.12560545d),
                new Point2d(0.14d,  0.12925602d),
                new Point2d(0.145d, 0.13286705d),
                new Point2d(0.15d,  0.13644267d),
                new Point2d(0.155d, 0.13998729d),
                new Point2d(0.16d,  0.14350554d),
                new Point2d(0.165d, 0.14700242d),
                new Point2d(0.17d,  0.15048326d),
                new Point2d(0.175d, 0.15395384d),
                new Point2d(0.18d,  0.15742041d),
                new Point2d(0.185d, 0.16088982d),
                new Point2d(0.19d,  0.16436961d),
                new Point2d(0.195d, 0.1678681d),
                new Point2d(0.2d,   0.17139461d),
                new Point2d(0.205d, 0.17495958d),
                new Point2d(0.21d,  0.17857488d),
                new Point2d(0.215d, 0.18225406d),
                new Point2d(0.22d,  0.18601282d),
                new Point2d(0.225d, 0.18986945d),
                new Point2d(0.23d,  0.19384563d),
                new Point2d(0.235d, 0.19796733d),
                new Point2d(0.24d,  0.20226621d),
                new Point2d(0.245d, 0.20678155d),
                new Point2d(0.25d,  0.21156312d),
                new Point2d(0.255d, 0.21666598d),
                new Point2d(0.26d,  0.22212683d),
                new Point2d(0.265d, 0.22798007d),
                new Point2d(0.27d,  0.23426238d),
                new Point2d(0.275d, 0.24101142d),
                new Point2d(0.28d,  0.24826334d),
                new Point2d(0.285d, 0.25604856d),
                new Point2d(0.29d,  0.26438505d),
                new Point2d(0.295d, 0.27326876d),
                new Point2d(0.3d,   0.28266191d),
                new Point2d(0.305d, 0.29248173d),
                new Point2d(0.31d,  0.30259514d),
                new Point2d(0.315d, 0.31282568d),
                new Point2d(0.32d,  0.32297509d),
                new Point2d(0.325d, 0.33285382d),
                new Point2d(0.33d,  0.34230843d),
                new Point2d(0.335d, 0.3512359d),
                new Point2d(0.34d,  0.35958329d),
                new Point2d(0.345d, 0.36733801d),
                new Point2d(0.35d,  0.37451517d),
                new Point2d(0.355d, 0.38114623d),
                new Point2d(0.36d,  0.38727466d),
                new Point2d(0.365d, 0.39298027d),
                new Point2d(0.37d,  0.39834325d),
                new Point2d(0.375d, 0.40342367d),
                new Point2d(0.38d,  0.40826783d),
                new Point2d(0.385d, 0.4129124d),
                new Point2d(0.39d,  0.41738713d),
                new Point2d(0.395d, 0.42171661d),
                new Point2d(0.4d,   0.42592153d),
                new Point2d(0.405d, 0.43001957d),
                new Point2d(0.41d,  0.43402609d),
                new Point2d(0.415d, 0.43795454d),
                new Point2d(0.42d,  0.44181693d),
                new Point2d(0.425d, 0.44562406d),
                new Point2d(0.43d,  0.44938577d),
                new Point2d(0.435d, 0.45311114d),
                new Point2d(0.44d,  0.4568086d),
                new Point2d(0.445d, 0.46048612d),
                new Point2d(0.45d,  0.4641513d),
                new Point2d(0.455d, 0.46781141d),
                new Point2d(0.46d,  0.47147358d),
                new Point2d(0.465d, 0.47514478d),
                new Point2d(0.47d,  0.47883196d),
                new Point2d(0.475d, 0.48254208d),
                new Point2d(0.48d,  0.48628221d),
                new Point2d(0.485d, 0.49005961d),
                new Point2d(0.49d,  0.49388175d),
                new Point2d(0.495d, 0.49775648d),
                new Point2d(0.5d,   0.50169205d),
                new Point2d(0.505d, 0.50569726d),
                new Point2d(0.51d,  0.50978155d),
                new Point2d(0.515d, 0.5139552d),
                new Point2d(0.52d,  0.51822942d),
                new Point2d(0.525d, 0.52261663d),
                new Point2d(0.53d,  0.52713068d),
                new Point2d(0.535d, 0.53178384d),
                new Point2d(0.54d,  0.53657439d),
                new Point2d(0.545d, 0.54149512d),
                new Point2d(0.55d,  0.54653719d),
                new Point2d(0.555d, 0.5516901d),
                new Point2d(0.56d,  0.55694184d),
                new Point2d(0.565d, 0.56227903d),
                new Point2d(0.57d,  0.5676872d),
                new Point2d(0.575d, 0.57315104d),
                new Point2d(0.58d,  0.57865476d),
                new Point2d(0.585d, 0.58418245d),
                new Point2d(0.59d,  0.58971838d),
                new Point2d(0.595d, 0.59524739d),
                new Point2d(0.6d,   0.60075512d),
                new Point2d(0.605d, 0.60622826d),
                new Point2d(0.61d,  0.61165473d),
                new Point2d(0.615d, 0.61702376d),
                new Point2d(0.62d,  0.62232597d),
                new Point2d(0.625d, 0.62755337d),
                new Point2d(0.63d,  0.63269928d),
                new Point2d(0.635d, 0.63775832d),
                new Point2d(0.64d,  0.64272625d),
                new Point2d(0.645d, 0.64760038d),
                new Point2d(0.65d,  0.65238795d),
                new Point2d(0.655d, 0.65710326d),
                new Point2d(0.66d,  0.66175893d),
                new Point2d(0.665d, 0.66636606d),
                new Point2d(0.67d,  0.67093465d),
                new Point2d(0.675d, 0.67547393d),
                new Point2d(0.68d,  0.67999266d),
                new Point2d(0.685d, 0.68449935d),
                new Point2d(0.69d,  0.68900248d),
                new Point2d(0.695d, 0.69351075d),
                new Point2d(0.7d,   0.69803335d),
                new Point2d(0.705d, 0.70258023d),
                new Point2d(0.71d,  0.7071625d),
                new Point2d(0.715d, 0.71179285d),
                new Point2d(0.72d,  0.71648076d),
                new Point2d(0.725d, 0.72122832d),
                new Point2d(0.73d,  0.7260368d),
                new Point2d(0.735d, 0.73090729d),
                new Point2d(0.74d,  0.73584065d),
                new Point2d(0.745d, 0.74083748d),
                new Point2d(0.75d,  0.74589798d),
                new Point2d(0.755d, 0.7510219d),
                new Point2d(0.76d,  0.75620844d),
                new Point2d(0.765d, 0.76145612d),
                new Point2d(0.77d,  0.76676266d),
                new Point2d(0.775d, 0.77212486d),
                new Point2d(0.78d,  0.77753847d),
                new Point2d(0.785d, 0.78299806d),
                new Point2d(0.79d,  0.78849695d),
                new Point2d(0.795d, 0.79402714d),
                new Point2d(0.8d,   0.79957926d),
                new Point2d(0.805d, 0.8051427d),
                new Point2d(0.81d,  0.81070568d),
                new Point2d(0.815d, 0.81625551d),
                new Point2d(0.82d,  0.82177885d),
                new Point2d(0.825d, 0.82726212d),
                new Point2d(0.83d,  0.83269187d),
                new Point2d(0.835d, 0.83805522d),
                new Point2d(0.84d,  0.84334024d),
                new Point2d(0.845d, 0.84853631d),
                new Point2d(0.85d,  0.85363434d),
                new Point2d(0.855d, 0.85862695d),
                new Point2d(0.86d,  0.86351175d),
                new Point2d(0.865d, 0.86830126d),
                new Point2d(0.87d,  0.87301065d),
                new Point2d(0.875d, 0.87765373d),
                new Point2d(0.88d,  0.88224317d),
                new Point2d(0.885d, 0.8867907d),
                new Point2d(0.89d,  0.89130721d),
                new Point2d(0.895d, 0.89580291d),
                new Point2d(0.9d,   0.90028742d),
                new Point2d(0.905d, 0.90476986d),
                new Point2d(0.91d,  0.90925894d),
                new Point2d(0.915d, 0.913763d),
                new Point2d(0.92d,  0.9182901d),
                new Point2d(0.925d, 0.92284807d),
                new Point2d(0.93d,  0.92744454d),
                new Point2d(0.935d, 0.932087d),
                new Point2d(0.94d,  0.93678282d),
                new Point2d(0.945d, 0.94153934d),
                new Point2d(0.95d,  0.94636385d),
                new Point2d(0.955d, 0.95126364d),
                new Point2d(0.96d,  0.95624604d),
                new Point2d(0.965d, 0.96131848d),
                new Point2d(0.97d,  0.96648846d),
                new Point2d(0.975d, 0.97176364d),
                new Point2d(0.98d,  0.97715187d),
                new Point2d(0.985d, 0.98266118d),
                new Point2d(0.99d,  0.98829986d),
                new Point2d(0.995d, 0.9940765d),
                new Point2d(1d,     1d),
            };
        }

        /// <summary>
        /// Build a map from hsp space to conventional hsv hue space os we can repeatedly look up qualities as we convert back and forth between these two colour spaces
        /// </summary>
        /// <returns></returns>
        internal static Function HsvToHspHueMap()
        {
            // The map is built on first use and then reused.
            if (_hsvToHsp == null)
            {
                // we're looking up y = x, so we'll need to flip all the values;
                var samples = HspSamples();
                // Swapping X and Y turns the sample curve into its inverse. This holds only while
                // the samples rise steadily on both axes, from (0, 0) to (1, 1).
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = new Point2d(samples[i].Y, samples[i].X);
                _hsvToHsp = new InterpolationFunction(InterpolationAlgorithm.Linear, samples);
            }

            return _hsvToHsp;
        }

        internal static Function HspToHsvHueMap()
        {
            if (_hspToHsv == null)
            {
                // The samples are used as given and linearly interpolated between points 0.005
                // apart.
                _hspToHsv = new InterpolationFunction(InterpolationAlgorithm.Linear, HspSamples());
            }

            return _hspToHsv;
        }

        private static Function _hsvToHsp;
        private static Function _hspToHsv;


        /// <summary>
        /// CIE XYZ coordinates of the spectral locus
        /// </summary>
        private static readonly PointF[] _cieSpectralLocus =
        {
            new PointF(0.172710f, 0.004431f), // 380
            new PointF(0.169272f, 0.006426f), // 385
            new PointF(0.165824f, 0.008742f), // 390
            new PointF(0.162369f, 0.011380f), // 395
            new PointF(0.158908f, 0.014337f), // 400
            new PointF(0.155441f, 0.017614f), // 405
            new PointF(0.151971f, 0.021210f), // 410
            new PointF(0.148497f, 0.025125f), // 415
            new PointF(0.145021f, 0.029358f), // 420
            new PointF(0.138068f, 0.038776f), // 430
            new PointF(0.131120f, 0.049460f), // 440
            new PointF(0.124187f, 0.061405f), // 450
            new PointF(0.117276f, 0.074606f), // 460
            new PointF(0.110396f, 0.089061f), // 470
            new PointF(0.103557f, 0.104764f), // 480
            new PointF(0.096767f, 0.121710f), // 490
            new PointF(0.090034f, 0.139896f), // 500
            new PointF(0.083369f, 0.159317f), // 510
            new PointF(0.076778f, 0.179969f), // 520
            new PointF(0.070272f, 0.201847f), // 530
            new PointF(0.063858f, 0.224948f), // 540
            new PointF(0.059343f, 0.242177f), // 545
            new PointF(0.054905f, 0.259941f), // 550
            new PointF(0.050568f, 0.278151f), // 555
            new PointF(0.046357f, 0.296721f), // 560
            new PointF(0.042297f, 0.315564f), // 565
            new PointF(0.038413f, 0.334592f), // 570
            new PointF(0.034729f, 0.353719f), // 575
            new PointF(0.031271f, 0.372856f), // 580
            new PointF(0.025664f, 0.407110f), // 590
            new PointF(0.020845f, 0.440900f), // 600
            new PointF(0.016792f, 0.474008f), // 610
            new PointF(0.013482f, 0.506217f), // 620
            new PointF(0.010893f, 0.537310f), // 630
            new PointF(0.009003f, 0.567068f), // 640
            new PointF(0.007789f, 0.595273f), // 650
            new PointF(0.007229f, 0.621709f), // 660
            new PointF(0.007231f, 0.640929f), // 690
            new PointF(0.007599f, 0.658987f), // 700
            new PointF(0.008321f, 0.675924f), // 710
            new PointF(0.009380f, 0.691778f), // 720
            new PointF(0.010763f, 0.706592f), // 730
            new PointF(0.012456f, 0.720404f), // 740
            new PointF(0.014442f, 0.733255f), // 750
            new PointF(0.016708f, 0.745185f), // 760
            new PointF(0.019239f, 0.756234f), // 770
            new PointF(0.022021f, 0.766444f), // 780
            new PointF(0.025039f, 0.775853f), // 790
            new PointF(0.028278f, 0.784501f), // 800
            new PointF(0.031724f, 0.792431f), // 810
            new PointF(0.035361f, 0.799680f), // 820
            new PointF(0.039177f, 0.806291f), // 830
            new PointF(0.043155f, 0.812302f), // 840
            new PointF(0.047291f, 0.817743f), // 850
            new PointF(0.051614f, 0.822599f), // 860
            new PointF(0.056164f, 0.826843f), // 870
            new PointF(0.060980f, 0.830449f), // 880
            new PointF(0.066102f, 0.833390f), // 890
            new PointF(0.071567f, 0.835641f), // 900
            new PointF(0.074442f, 0.836499f), // 910
            new PointF(0.077417f, 0.837174f), // 920
            new PointF(0.080497f, 0.837663f), // 930
            new PointF(0.083689f, 0.837963f), // 940
            new PointF(0.090423f, 0.837982f), // 960
            new PointF(0.097659f, 0.837205f), // 980
            new PointF(0.105435f, 0.835605f), // 1000
            new PointF(0.113790f, 0.833155f), // 1020
            new PointF(0.122765f, 0.829829f), // 1040
            new PointF(0.132398f, 0.825602f), // 1060
            new PointF(0.142728f, 0.820445f), // 1080
            new PointF(0.153795f, 0.814334f), // 1100
            new PointF(0.162501f, 0.809164f), // 1120
            new PointF(0.171695f, 0.803380f), // 1140
            new PointF(0.181441f, 0.796910f), // 1160
            new PointF(0.191800f, 0.789677f), // 1180
            new PointF(0.202835f, 0.781608f), // 1200
            new PointF(0.214610f, 0.772629f), // 1220
            new PointF(0.227186f, 0.762665f), // 1240
            new PointF(0.240627f, 0.751642f), // 1260
            new PointF(0.254994f, 0.739485f), // 1280
            new PointF(0.270350f, 0.726120f), // 1300
            new PointF(0.286759f, 0.711474f), // 1320
            new PointF(0.304283f, 0.695470f), // 1340
            new PointF(0.322983f, 0.678036f), // 1360
            new PointF(0.342924f, 0.659097f), // 1380
            new PointF(0.364167f, 0.638578f), // 1400
            new PointF(0.386775f, 0.616405f), // 1420
            new PointF(0.437607f, 0.565717f), // 1460
            new PointF(0.580939f, 0.421788f), // 1540
            new PointF(0.663764f, 0.338123f), // 1580
            new PointF(0.734434f, 0.266082f) // 1600
        };

        /// <summary>
        /// CIE XYZ coordinates of the blackbody locus (1000 -> ∞ °K)
        /// </summary>
        private static readonly PointF[] _ciePlanckianLocus =
        {
            new PointF(0.667781f, 0.334050f), // 1.000 °K
            new PointF(0.651650f, 0.348935f), // 1.500
            new PointF(0.635887f, 0.362560f), // 2.000
            new PointF(0.628097f, 0.368877f), // 2.250
            new PointF(0.620346f, 0.374850f), // 2.500
            new PointF(0.612614f, 0.380470f), // 2.750
            new PointF(0.604883f, 0.385728f), // 3.000
            new PointF(0.597136f, 0.390615f), // 3.250
            new PointF(0.589355f, 0.395120f), // 3.500
            new PointF(0.581520f, 0.399235f), // 3.750
            new PointF(0.573615f, 0.402950f), // 4.000
            new PointF(0.565622f, 0.406256f), // 4.250
            new PointF(0.557521f, 0.409144f), // 4.500
            new PointF(0.549296f, 0.411603f), // 4.750
            new PointF(0.540928f, 0.413625f), // 5.000
            new PointF(0.534662f, 0.414831f), // 5.250
            new PointF(0.528330f, 0.415801f), // 5.500
            new PointF(0.521956f, 0.416541f), // 5.750
            new PointF(0.515561f, 0.417058f), // 6.000
            new PointF(0.509168f, 0.417357f), // 6.250
            new PointF(0.502799f, 0.417446f), // 6.500
            new PointF(0.490223f, 0.417017f), // 7.000
            new PointF(0.479698f, 0.416029f), // 7.500
            new PointF(0.469338f, 0.414448f), // 8.000
            new PointF(0.459039f, 0.412242f), // 8.500
            new PointF(0.448697f, 0.409379f), // 9.000
            new PointF(0.438209f, 0.405827f), // 9.500
            new PointF(0.427472f, 0.401555f), // 10.000
            new PointF(0.416383f, 0.396530f), // 10.500
            new PointF(0.404838f, 0.390720f), // 11.000
            new PointF(0.391833f, 0.383545f), // 12.000
            new PointF(0.378309f, 0.375310f), // 13.000
            new PointF(0.371391f, 0.370761f), // 13.500
            new PointF(0.364392f, 0.365904f), // 14.000
            new PointF(0.357326f, 0.360725f), // 14.500
            new PointF(0.350210f, 0.355211f), // 15.000
            new PointF(0.343255f, 0.349519f), // 15.500
            new PointF(0.336260f, 0.343502f), // 16.000
            new PointF(0.322115f, 0.330525f), // 17.000
            new PointF(0.307713f, 0.316334f), // 18.000
            new PointF(0.292987f, 0.300983f), // 19.000
            new PointF(0.277876f, 0.284527f), // 20.000
            new PointF(0.262314f, 0.267021f), // 21.000
            new PointF(0.229582f, 0.229075f) // ∞
        };

        /// <summary>
        /// CIE linear spectral colour data produced from wavelength values.
        /// </summary>
        private static readonly PointF[] _cieSpectralLoci =
        {
            new PointF(0.1727f, 0.0044f),
            new PointF(0.1443f, 0.0303f),
            new PointF(0.1258f, 0.0584f),
            new PointF(0.1116f, 0.0865f),
            new PointF(0.0923f, 0.1335f),
            new PointF(0.0708f, 0.2002f),
            new PointF(0.0470f, 0.2936f),
            new PointF(0.0248f, 0.4129f),
            new PointF(0.0107f, 0.5402f),
            new PointF(0.0076f, 0.6576f),
            new PointF(0.0180f, 0.7510f),
            new PointF(0.0440f, 0.8135f),
            new PointF(0.0796f, 0.8375f),
            new PointF(0.1210f, 0.8305f),
            new PointF(0.1605f, 0.8104f),
            new PointF(0.1979f, 0.7853f),
            new PointF(0.2358f, 0.7557f),
            new PointF(0.2705f, 0.7260f),
            new PointF(0.3050f, 0.6948f),
            new PointF(0.3420f, 0.6600f),
            new PointF(0.3772f, 0.6259f),
            new PointF(0.4124f, 0.5909f),
            new PointF(0.4506f, 0.5528f),
            new PointF(0.4817f, 0.5215f),
            new PointF(0.5149f, 0.4882f),
            new PointF(0.5521f, 0.4508f),
            new PointF(0.5768f, 0.4260f),
            new PointF(0.6043f, 0.3982f),
            new PointF(0.6290f, 0.3733f),
            new PointF(0.6678f, 0.3340f),
            new PointF(0.6996f, 0.3018f),
            new PointF(0.7267f, 0.2740f),
        };


        /// <summary>
        /// CIE linear spectral colour data of a corresponding pair
        /// found on <see cref="_cieSpectralLocus"/> and <see cref="_cieSpectralPerp"/>
        /// </summary>
        private static readonly PointF[] _cieSpectralPerp =
        {
            new PointF(0.1680f, -0.0044f),
            new PointF(0.1364f, 0.0241f),
            new PointF(0.1171f, 0.0535f),
            new PointF(0.1025f, 0.0823f),
            new PointF(0.0830f, 0.1301f),
            new PointF(0.0612f, 0.1974f),
            new PointF(0.0373f, 0.2914f),
            new PointF(0.0149f, 0.4114f),
            new PointF(0.0007f, 0.5395f),
            new PointF(-0.0024f, 0.6579f),
            new PointF(0.0082f, 0.7532f),
            new PointF(0.0359f, 0.8193f),
            new PointF(0.0782f, 0.8474f),
            new PointF(0.1247f, 0.8398f),
            new PointF(0.1657f, 0.8189f),
            new PointF(0.2038f, 0.7933f),
            new PointF(0.2421f, 0.7634f),
            new PointF(0.2771f, 0.7335f),
            new PointF(0.3118f, 0.7022f),
            new PointF(0.3489f, 0.6672f),
            new PointF(0.3842f, 0.6330f),
            new PointF(0.4195f, 0.5980f),
            new PointF(0.4576f, 0.5598f),
            new PointF(0.4888f, 0.5286f),
            new PointF(0.5220f, 0.4953f),
            new PointF(0.5592f, 0.4578f),
            new PointF(0.5839f, 0.4330f),
            new PointF(0.6114f, 0.4053f),
            new PointF(0.6361f, 0.3804f),
            new PointF(0.6749f, 0.3411f),
            new PointF(0.7067f, 0.3088f),
            new PointF(0.7339f, 0.2810f),
        };


        /// <summary>
        /// CIE linear spectral colour wavelength of a corresponding pair
        /// found on <see cref="_cieSpectralLocus"/> and <see cref="_cieSpectralPerp"/>
        /// </summary>
        private static readonly int[] _cieSpectralWavelengths =
        {
            380,
            460,
            470,
            475,
            480,
            485,
            490,
            495,
            500,
            505,
            510,
            515,
            520,
            525,
            530,
            535,
            540,
            545,
            550,
            555,
            560,
            565,
            570,
            575,
            580,
            585,
            590,
            595,
            600,
            610,
            620,
            640,
        };


        /// <summary>
        /// CIE linear colour temperature data produced from a Kelvin temperature.
        /// </summary>
        private static readonly PointF[] _ciePlanckianLoci =
        {
            new PointF(0.589f, 0.3953f),
            new PointF(0.5302f, 0.4155f),
            new PointF(0.4805f, 0.4161f),
            new PointF(0.4403f, 0.4066f),
            new PointF(0.4085f, 0.3926f),
            new PointF(0.3836f, 0.3787f),
            new PointF(0.3639f, 0.3656f),
            new PointF(0.3479f, 0.3534f),
            new PointF(0.3354f, 0.3427f),
            new PointF(0.3249f, 0.3332f),
            new PointF(0.3093f, 0.3179f),
            new PointF(0.2979f, 0.3062f),
            new PointF(0.2893f, 0.2971f),
            new PointF(0.2829f, 0.2900f),
            new PointF(0.2296f, 0.2291f),
        };


        /// <summary>
        /// CIE linear colour temperature data of a corresponding pair
        /// found on <see cref="_ciePlanckianPerp"/> and <see cref="_ciePlanckianLoci"/>.
        /// </summary>
        private static readonly PointF[] _ciePlanckianPerp =
        {
            new PointF(0.5991f, 0.4035f),
            new PointF(0.5440f, 0.4334f),
            new PointF(0.4940f, 0.4373f),
            new PointF(0.4514f, 0.4309f),
            new PointF(0.4171f, 0.4189f),
            new PointF(0.3904f, 0.4057f),
            new PointF(0.3681f, 0.3925f),
            new PointF(0.3497f, 0.3800f),
            new PointF(0.3354f, 0.3690f),
            new PointF(0.3231f, 0.3586f),
            new PointF(0.3039f, 0.3407f),
            new PointF(0.2906f, 0.3274f),
            new PointF(0.2804f, 0.3167f),
            new PointF(0.2725f, 0.3083f),
            new PointF(0.2149f, 0.2427f),
        };


        /// <summary>
        /// CIE linear colour temperature data of a corresponding pair
        /// found on <see cref="_ciePlanckianPerp"/> and <see cref="_ciePlanckianLoci"/>.
        /// </summary>
        private static readonly int[] _ciePlanckianKelvin =
        {
            1500,
            2000,
            2500,
            3000,
            3500,
            4000,
            4500,
            5000,
            5500,
            6000,
            7000,
            8000,
            9000,
            10000,
            int.MaxValue,
        };


        /// <summary>
        /// CIE XYZ coordinate
        /// </summary>
        private static readonly PointF _cieRedGamutPoint = new PointF(0.6401f, 0.3300f);

        /// <summary>
        /// CIE XYZ coordinate
        /// </summary>
        private static readonly PointF _cieGreenGamutPoint = new PointF(0.3000f, 0.6000f);

        /// <summary>
        /// CIE XYZ coordinate
        /// </summary>
        private static readonly PointF _cieBlueGamutPoint = new PointF(0.1500f, 0.0600f);

        /// <summary>
        /// Pairs a locus point with a second point that fixes the direction of its tick, and stores
        /// the wavelength as Value.
        /// </summary>
        public struct SpectralLocus
        {
            public SpectralLocus(PointF location, PointF perpendicular, int value)
            {
                Location = location;
                Perpendicular = perpendicular;
                Value = value;

                var dx = perpendicular.X - location.X;
                var dy = perpendicular.Y - location.Y;
                // The factor is 180/π, so Angle is in degrees. It is measured from Location to
                // Perpendicular in frame coordinates, after the y flip.
                Angle = (float)(57.29577951308232d * Math.Atan2(dy, dx));
            }

            public PointF Location { get; }
            public PointF Perpendicular { get; }
            public float Angle { get; }
            public int Value { get; }
        }

        /// <summary>
        /// Pairs a locus point with a point on its iso line and stores the temperature as Value.
        /// </summary>
        public struct PlanckianLocus
        {
            public PlanckianLocus(PointF location, PointF iso, int value)
            {
                Location = location;
                Iso0 = iso;
                // Iso1 mirrors Iso0 through Location, giving a line centred on the locus point.
                // For example, location (0.5, 0.4) with iso (0.51, 0.41) gives Iso1 (0.49, 0.39).
                Iso1 = new PointF(
                    location.X - (iso.X - location.X),
                    location.Y - (iso.Y - location.Y));
                Value = value;
            }

            public PointF Location { get; }
            public PointF Iso0 { get; }
            public PointF Iso1 { get; }
            public int Value { get; }
        }



        private static PointF MapPoint(PointF point, RectangleF frame)
        {
            // Chromaticity y grows upward, so it is passed to the frame as 1 − y. For example, the
            // D65 white point (0.3127, 0.329) is placed at (0.3127, 0.671).
            return frame.PointAt(point.X, 1.0f - point.Y);
        }


        /// <summary>
        /// Remaps between <see cref="_cieSpectralLocus"/> and <paramref name="frame"/> values.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public static PointF[] MapYxySpectralLocus(RectangleF frame)
        {
            var result = new PointF[_cieSpectralLocus.Length];
            for (int i = 0; i < _cieSpectralLocus.Length; ++i)
                result[i] = MapPoint(_cieSpectralLocus[i], frame);
            return result;
        }

        /// <summary>
        /// Remaps between <see cref="_ciePlanckianLocus"/> and <paramref name="frame"/> values.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public static PointF[] MapYxyPlanckianLocus(RectangleF frame)
        {
            var result = new PointF[_ciePlanckianLocus.Length];
            for (int i = 0; i < _ciePlanckianLocus.Length; ++i)
                result[i] = MapPoint(_ciePlanckianLocus[i], frame);
            return result;
        }

        /// <summary>
        /// Remaps between <see cref="_cieSpectralLoci"/> and <see cref="_cieSpectralWavelengths"/>
        /// and into <paramref name="frame"/> values.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public static SpectralLocus[] MapYxySpectralLoci(RectangleF frame)
        {
            // The locus, perpendicular and wavelength arrays are read with the same index, so all
            // three must keep the same length and order.
            var result = new SpectralLocus[_cieSpectralLoci.Length];
            for (int i = 0; i < _cieSpectralLoci.Length; ++i)
            {
                var location = MapPoint(_cieSpectralLoci[i], frame);
                var perpendicular = MapPoint(_cieSpectralPerp[i], frame);

                var value = _cieSpectralWavelengths[i];

                result[i] = new SpectralLocus(location, perpendicular, value);
            }
            return result;
        }

        /// <summary>
        /// Remaps between <see cref="_ciePlanckianLoci"/> and <see cref="_ciePlanckianKelvin"/>
        /// and into <paramref name="frame"/> values.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public static PlanckianLocus[] MapYxyPlanckianLoci(RectangleF frame)
        {
            // The loci, perpendicular and Kelvin arrays are read with the same index, so all three
            // must keep the same length and order.
            var result = new PlanckianLocus[_ciePlanckianLoci.Length];
            for (int i = 0; i < _ciePlanckianLoci.Length; ++i)
            {
                var location = MapPoint(_ciePlanckianLoci[i], frame);
                var iso = MapPoint(_ciePlanckianPerp[i], frame);

                var kelvin = _ciePlanckianKelvin[i];

                result[i] = new PlanckianLocus(location, iso, kelvin);
            }
            return result;
        }

        /// <summary>
        /// Remaps the corners of the sRGB gamut into <paramref name="frame"/> values.
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <param name="frame"></param>
        public static void MapYxyRgbGamut(RectangleF frame, out PointF red, out PointF green, out PointF blue)
        {
            // Each gamut corner is placed in the frame with the same y flip as the locus curves.
            red = MapPoint(_cieRedGamutPoint, frame);
            green = MapPoint(_cieGreenGamutPoint, frame);
            blue = MapPoint(_cieBlueGamutPoint, frame);
        }


        public static ColourParseSource TryParseColour(string text, out Eto.Drawing.Color colour)
        {
            // The short form enables both fuzzy name matching and multi-word phrase parsing.
            return TryParseColour(text, out colour, true, true);
        }

        public static ColourParseSource TryParseColour(string text, out Eto.Drawing.Color colour, bool includeFuzzyParsing, bool includeMixedParsing)
        {
            // The colour is black on every path that returns None.
            colour = Eto.Drawing.Colors.Black;

            if (string.IsNullOrWhiteSpace(text))
                return ColourParseSource.None;

            // The random keywords are tested first so the fuzzy name search can never turn them
            // into a nearby named colour.
            if (TryParseRandomColour(text, out colour))
                return ColourParseSource.Random;

            // Open Color names such as "oc gray 5" contain both channel letters and a number, so
            // they must be tried before channel parsing claims them.
            if (TryParseOpenColor(text, out colour))
                return ColourParseSource.OpenColor;
            if (TryParseChannelsColour(text, out colour))
                return ColourParseSource.Channels;
            if (TryParseStandardColour(text, includeFuzzyParsing, out colour))
                return ColourParseSource.Standard;
            if (includeMixedParsing && TryParseMixedColour(text, out colour))
                return ColourParseSource.Interpreted;
            // A bare number is rejected before the hex parse, so text like "123456" never becomes
            // a colour.
            if (Maths.Parse(text, out double _))
                return ColourParseSource.None; // We won't parse pure numbers as colours, since it's probably a mistake.
            // Only the short hex style is accepted at this last step.
            if (Eto.Drawing.Color.TryParse(text, out colour, Eto.Drawing.ColorStyles.ShortHex))
                return ColourParseSource.Eto;

            return ColourParseSource.None;
        }

        /// <summary>
        /// Tries to read text as numbers, with an optional colour-space name made of channel
        /// letters, such as "hsv 30 1 1" or "255 128 0".
        /// </summary>
        private static bool TryParseChannelsColour(string text, out Eto.Drawing.Color colour)
        {
            colour = Eto.Drawing.Colors.Black;

            var names = HarvestChannelNames(text);
            var values = HarvestChannelValues(text);

            // This decides between the 0–255 and 0–1 scales. Any "." or any non-integer value
            // means 0–1. Otherwise at least one value of 2 or more is needed, so "0 0 1" stays in
            // 0–1 and means blue.
            bool IntegerChannelsImplied()
            {
                // if any decimal place appears then it is unlikely that we are talking about an integer rgb
                if (text.Contains(".")) return false;

                // are there any floats, even in text like 'rgb9'
                if (values.TrueForSome(d => d != (int)d)) return false;

                // is there a number more than 1, such as a bit depth, or percentage
                return values.TrueForSome(e => e >= 2f);
            }

            // With no channel letters, three or four numbers are read as r, g, b and an optional
            // alpha. For example "255 128 0" becomes about (1, 0.5, 0) after dividing by 255,
            // while "1 0.5 0" is used as is.
            if (names.Count == 0 && values.Count >= 3 && values.Count <= 4) // user provided no clue as to what colour space it is
            {
                // pad values with 0
                while (values.Count < 3)
                    values.Add(0);

                // are we dealing with rgb ranges, i.e. if any of the values are not obviously 0.0 - 1.0 we will assume 0-255
                if (IntegerChannelsImplied())
                {
                    // Alpha is divided by 255 too when four integer values are given, so "255 0 0
                    // 255" keeps full opacity.
                    for (int i = 0; i < values.Count; i++)
                        values[i] /= 255.0f;
                }

                // pad alpha value
                while (values.Count < 4)
                    values.Add(1);

                // assume it's rgb[a]
                colour = new Eto.Drawing.Color(values[0].Clip(0, 1), values[1].Clip(0, 1), values[2].Clip(0, 1), values[3].Clip(0, 1));
                return true;
            }



            // "srgb" always means 0–255 integers. Plain "rgb" means 0–255 only when
            // IntegerChannelsImplied agrees: "rgb 255 0 0" takes this branch and "rgb 1 0 0" falls
            // through to the 0–1 branch below.
            if (ChannelsEqual(names, "srgb") || (ChannelsEqual(names, "rgb") && IntegerChannelsImplied())) // user provided integer values assuming 8-bit rgb values
            {
                if (values.Count == 3)
                {
                    // Values are clipped to 0–255 and then truncated, so 127.9 becomes 127. Alpha
                    // is always fully opaque here.
                    colour = Eto.Drawing.Color.FromArgb(
                        ((int)(values[0].Clip(0, 255))),
                        ((int)(values[1].Clip(0, 255))),
                        ((int)(values[2].Clip(0, 255))),
                        255);
                    return true;
                }
                else return false;
            }

            // A fourth value is read as alpha only in this 0–1 branch.
            if (ChannelsEqual(names, "rgb"))
            {
                if (values.Count == 3)
                {
                    colour = new Eto.Drawing.Color(
                        values[0].Clip(0, 1),
                        values[1].Clip(0, 1),
                        values[2].Clip(0, 1));
                    return true;
                }
                else if (values.Count == 4)
                {
                    colour = new Eto.Drawing.Color(
                        values[0].Clip(0, 1),
                        values[1].Clip(0, 1),
                        values[2].Clip(0, 1),
                        values[3].Clip(0, 1));
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "hsv") || ChannelsEqual(names, "hsb"))
            {
                if (values.Count == 3)
                {
                    // Hue is in degrees (0–360); saturation and value are in 0–1.
                    Hsv_Rgb(values[0], values[1], values[2], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r, g, b);
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "hsl"))
            {
                if (values.Count == 3)
                {
                    Hsl_Rgb(values[0], values[1], values[2], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r, g, b);
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "hsp"))
            {
                if (values.Count == 3)
                {
                    Hsp_Rgb(values[0], values[1], values[2], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r, g, b);
                    return true;
                }
                else return false;
            }


            if (ChannelsEqual(names, "xyz"))
            {
                if (values.Count == 3)
                {
                    // X, Y and Z are expected on the 0–100 scale. Colours outside the sRGB gamut
                    // come back outside 0–1 and are clipped here.
                    Xyz_Rgb(values[0], values[1], values[2], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "lab"))
            {
                if (values.Count == 3)
                {
                    // L is expected in 0–100, a and b roughly in ±100. The result goes through XYZ
                    // and is clipped to the sRGB range.
                    Lab_Xyz(values[0], values[1], values[2], out float X, out float Y, out float Z);
                    Xyz_Rgb(X, Y, Z, out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "yxy") || ChannelsEqual(names, "cie"))
            {
                if (values.Count == 3)
                {
                    // Values are read in the order Y, x, y, with Y on the 0–100 scale and x, y as
                    // chromaticity in 0–1.
                    Yxy_Xyz(values[0], values[1], values[2], out float X, out float Y, out float Z);
                    Xyz_Rgb(X, Y, Z, out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "cmy"))
            {
                if (values.Count == 3)
                {
                    // Plain CMY values are percentages, so "cmy 0 100 100" gives pure red.
                    Cmy_Rgb(0.01f * values[0], 0.01f * values[1], 0.01f * values[2], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
                    return true;
                }
                else return false;
            }

            if (ChannelsEqual(names, "cmyk"))
            {
                if (values.Count == 4)
                {
                    // CMYK needs exactly four percentage values: "cmyk 0 100 100 0" gives red, and
                    // a K of 100 gives black.
                    Cmyk_Rgb(0.01f * values[0], 0.01f * values[1], 0.01f * values[2], 0.01f * values[3], out float r, out float g, out float b);
                    colour = new Eto.Drawing.Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
                    return true;
                }
                else return false;
            }

            // Any other letter sequence, or a count of values that does not fit the space, falls
            // through and is not taken as channels.
            return false;
        }

        private static List<char> HarvestChannelNames(string text)
        {
            // Every letter from the channel alphabet is collected in the order it appears,
            // wherever it occurs. So "rgba" yields four names and matches none of the patterns,
            // and a stray letter elsewhere in the text changes the result.
            var result = new List<char>(3);

            for (int i = 0; i < text.Length; i++)
            {
                var c = char.ToLowerInvariant(text[i]);
                if (_channelNames.Contains(c))
                    result.Add(c);
            }

            return result;
        }

        private static List<float> HarvestChannelValues(string text)
        {
            var result = new List<float>(3);
            var chunk = string.Empty;

            // The loop runs one step past the end and feeds a '\0' character, which is not a value
            // character, so the last number is flushed like any other.
            for (int i = 0; i <= text.Length; i++)
            {
                var c = i == text.Length ? '\0' : text[i];

                if (_channelValues.Contains(c))
                    chunk += c;
                else
                {
                    if (!string.IsNullOrEmpty(chunk))
                    {
                        // A percent sign scales the number by 0.01, so "50%" becomes 0.5.
                        if (chunk.Contains("%"))
                        {
                            if (float.TryParse(chunk.Replace("%", string.Empty), out float value))
                                result.Add(0.01f * value);
                        }
                        else if (float.TryParse(chunk, out float value))
                            result.Add(value);

                    }

                    chunk = string.Empty;
                }
            }

            return result;
        }

        private static readonly char[] _channelNames = "abceghiklmprsvxyz".ToCharArray();
        private static readonly char[] _channelValues = "0123456789.+-%".ToCharArray();

        private static bool ChannelsEqual(List<char> channels, string pattern)
        {
            // Matching is exact and order-sensitive: "bgr" does not match "rgb".
            if (channels.Count != pattern.Length)
                return false;
            for (int i = 0; i < channels.Count; i++)
                if (channels[i] != pattern[i])
                    return false;
            return true;
        }

        /// <summary>
        /// The fixed seed gives the same sequence of random colours in every run of the process.
        /// </summary>
        private static readonly Random _random = new Random(1);

        /// <summary>
        /// Only the words Any, Random and Octarine, compared ignoring case, give a random opaque
        /// colour.
        /// </summary>
        private static bool TryParseRandomColour(string text, out Eto.Drawing.Color colour)
        {
            // Only these three whole words count; surrounding text makes the match fail.
            if (text.Equals("Any", StringComparison.OrdinalIgnoreCase)
                || text.Equals("Random", StringComparison.OrdinalIgnoreCase)
                || text.Equals("Octarine", StringComparison.OrdinalIgnoreCase))
            {
                // Random is not safe for concurrent use, so the three draws are taken under one
                // lock to keep a colour's channels from the same sequence.
                lock (_random)
                {
                    var r = (float)_random.NextDouble();
                    var g = (float)_random.NextDouble();
                    var b = (float)_random.NextDouble();
                    colour = new Eto.Drawing.Color(r, g, b);
                }
                return true;
            }
            else
            {
                colour = Eto.Drawing.Colors.Black;
                return false;
            }
        }


        /// <summary>
        /// Convert a string to an open color swatch, should a match be found.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="colour"></param>
        /// <returns></returns>
        private static bool TryParseOpenColor(string text, out Eto.Drawing.Color colour)
        {
            text = text.ToUpperInvariant().Replace("GRAY", "Gray");
            text = text.ToUpperInvariant().Replace("GREY", "Gray");
            text = text.ToUpperInvariant().Replace("COLOUR", "COLOR");

            var aliases = new string[] { "oc", "opencolor", "open-color" };
            for (int i = 0; i < aliases.Length; ++i)
            {
                // The alias prefix is optional and matched ignoring case. After it is removed,
                // leading spaces, tabs, ':', ';' and '=' are trimmed.
                if (text.StartsWith(aliases[i], StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(aliases[i].Length);
                    text = text.TrimStart(' ', '\t', ':', ';', '=');
                    break;
                }
            }



            foreach (var name in Enum.GetNames(typeof(Eto.Drawing.OpenColor.Family)))
            {
                // The text must start with a family name, and the rest must parse as an integer.
                // The family is then parsed again from the name to get the enum value.
                if (text.StartsWith(name, StringComparison.OrdinalIgnoreCase) &&
                   Maths.Parse(text.Substring(name.Length).Trim(), out int number) &&
                   Enum.TryParse<Eto.Drawing.OpenColor.Family>(name, out var family))
                {
                    colour = Eto.Drawing.OpenColor.Create(family, number);
                    return true;
                }
            }


            colour = Eto.Drawing.Colors.Black;
            return false;
        }


        /// <summary>
        /// Convert a string to a standardized named colour from the Html5 standard;
        /// also uses standard alias for web colours X11 (Unix/X11/HTML).
        /// </summary>
        /// <param name="text"></param>
        /// <param name="colour"></param>
        /// <returns></returns>
        private static bool TryParseStandardColour(string text, bool fuzzySearch, out Eto.Drawing.Color colour)
        {
            // An exact palette match is always preferred over a fuzzy one.
            var exact = NamedPalette.StandardFullPalette.Find(text);
            if (exact != null)
            {
                colour = exact.Colour;
                return true;
            }

            if (fuzzySearch)
            {
                exact = NamedPalette.StandardFullPalette.FindFuzzy(text, out int editDistance);
                // The allowed edit distance grows with length but never exceeds 2. A 3-letter text
                // must match exactly, "yelow" (5 letters) may differ by 1, and texts of 8 or more
                // letters may differ by 2.
                if (exact != null && editDistance <= Math.Min(2, text.Length / 4))
                {
                    colour = exact.Colour;
                    return true;
                }
            }

            colour = Eto.Drawing.Colors.Black;

            return false;
        }

        /// <summary>
        /// A string of text that can be converted to a colour, and where a value doesn't resolve to adjectives.
        /// </summary>
        private readonly struct MixedFragment
        {
            /// <summary>
            /// Only one of IsText, IsColour and IsAdjective is ever true for a fragment, set by
            /// whichever constructor built it.
            /// </summary>
            public MixedFragment(string text)
            {
                Text = text;
                Colour = Eto.Drawing.Colors.Black;
                Adjective = ColourAdjective.None;
                IsText = true;
                IsColour = false;
                IsAdjective = false;
            }
            public MixedFragment(Eto.Drawing.Color colour)
            {
                Text = string.Empty;
                Colour = colour;
                Adjective = ColourAdjective.None;
                IsText = false;
                IsColour = true;
                IsAdjective = false;
            }
            public MixedFragment(ColourAdjective adjective)
            {
                Text = string.Empty;
                Colour = Eto.Drawing.Colors.Black;
                Adjective = adjective;
                IsText = false;
                IsColour = false;
                IsAdjective = true;
            }
            public string Text { get; }
            public Eto.Drawing.Color Colour { get; }
            public ColourAdjective Adjective { get; }
            public bool IsText { get; }
            public bool IsColour { get; }
            public bool IsAdjective { get; }

            public override string ToString()
            {
                if (IsText) return "txt: '" + Text + "'";
                if (IsColour) return $"col: '{Colour}'";
                if (IsAdjective) return $"adj: '{Adjective}'";

                return base.ToString();
            }

            public MixedFragment AsAdjective()
            {
                // Colour fragments, and text that names no adjective, come back as an adjective
                // fragment holding None. The caller treats that as a failed match.
                if (IsAdjective) return this;
                if (IsText)
                {
                    // Adjective names are matched against the whole word, ignoring case.
                    foreach (var name in Enum.GetNames(typeof(ColourAdjective)))
                        if (string.Equals(name, Text, StringComparison.OrdinalIgnoreCase))
                            return new MixedFragment((ColourAdjective)Enum.Parse(typeof(ColourAdjective), name));
                }

                return new MixedFragment(ColourAdjective.None);
            }
        }


        /// <summary>
        /// • Tries to parse words not as colours, but as colour 'operations'; 
        /// which is to say, it infers a sequence of operations from a phrase like 'cool blue', and translates/applies those to the input values.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="colour"></param>
        /// <returns></returns>
        private static bool TryParseMixedColour(string text, out Eto.Drawing.Color colour)
        {
            colour = Eto.Drawing.Colors.Black;

            // Split the text by spaces...
            var candidates = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A single word is never treated as a phrase; one-word names are handled by the other
            // parsers.
            if (candidates.Length < 2) return false;

            // Convert text fragments into a collection of text fragments (which may be parsed as colours or adjectives if resolvable)
            var fragments = candidates.Convert(s => new MixedFragment(s));

            // Merge fragments of text that can be resolved into 'sensible' colours or adjectives by reading more than one symbol;
            // merge backwards from the end because we'll hit adjectives at the end.
            if (!MergeMixedFragments(ref fragments)) return false;

            // Adjectives have to hit a known colour at the end.
            if (fragments.Last().IsColour == false) return false;

            // Our fragments should now either be colours or adjectives, let's flip them to be in the writing order...
            Array.Reverse(fragments);

            // Apply changes to the result...
            colour = fragments[0].Colour;
            for (int i = 1; i < fragments.Length; ++i)
            {
                // If we hit another colour, we assume mixing...
                if (fragments[i].IsColour) colour = MixColours(colour, fragments[i].Colour);
                else if (fragments[i].IsAdjective) colour = ApplyAdjective(colour, fragments[i].Adjective);
                else return false; // Nothing should ever use this fallback path :p
            }

            return true;
        }

        /// <summary>
        /// Takes a series of words and finds phrases like 'warm blue' and 'super light'.
        /// </summary>
        /// <param name="fragments">Mixed fragments to merge into colours and adjectives.</param>
        /// <returns>true if merged phrases were determined to be valid, false otherwise.</returns>
        private static bool MergeMixedFragments(ref MixedFragment[] fragments)
        {
            // We'll merge starting with increasing chunk of text, effectively
            // matching as many adjectives as possible to a known colour.
            // After we've found a maximal length set of words that will match a colour, then
            // we'll search in the opposite direction to see if we can find an adjective,
            // and move that into the colour fragment where possible.
            var array = fragments;

            string Join(int start)
            {
                var text = new StringBuilder();
                for (int i = start; i < array.Length; i++)
                {
                    // Every word after the first gets a leading space, so a join that starts past
                    // index 0 begins with one; Trim removes it.
                    if (i > 0) text.Append(" ");
                    text.Append(array[i].Text);
                }
                return text.ToString().Trim();
            }

            var result = new Stack<MixedFragment>();
            bool encounteredColour = false;


            // Read from the front;
            for (int i = 1; i < array.Length; ++i)
            {
                // The nested parse turns fuzzy and mixed parsing off. That stops the recursion and
                // keeps a misspelt fragment from passing as a colour. The loop starts at 1, so it
                // tries the longest trailing phrase that is shorter than the whole text. For "very
                // warm sky blue" it tries "warm sky blue", then "sky blue", then "blue".
                if (TryParseColour(Join(i), out var colour, false, false) != ColourParseSource.None)
                {
                    // Everything from the matched word onward is cut away, leaving only the
                    // leading words still to be read.
                    array = array.RemoveRange(i, fragments.Length - i);
                    result.Push(new MixedFragment(colour));
                    encounteredColour = true;
                    break;
                }
            }


            // Nothing usable to work with
            if (!encounteredColour) return false;



            // read from the end
            while (!Grasshopper.Extensions.ArrayEx.IsNullOrEmpty(array) && encounteredColour)
            {
                // Each pass peels either the longest trailing colour phrase or one trailing
                // adjective off the remaining words. The loop ends when no words are left; it
                // returns false if a word is neither.
                encounteredColour = false;
                for (int i = 0; i < array.Length; ++i)
                {
                    if (TryParseColour(Join(i), out var colour, false, false) != ColourParseSource.None)
                    {
                        array = array.RemoveRange(i, array.Length - i);
                        result.Push(new MixedFragment(colour));
                        encounteredColour = true;
                        break;
                    }
                }

                // Reverse the look up direction and pray we discovered an adjective.
                if (!encounteredColour)
                {
                    // When no trailing phrase is a colour, the last remaining word must be a known
                    // adjective, or the whole phrase is rejected.
                    var fragment = array.Last().AsAdjective();
                    if (fragment.Adjective == ColourAdjective.None)
                        return false; // Bail out!

                    array = array.RemoveAt(array.Length - 1);
                    result.Push(fragment);

                    encounteredColour = true;
                }
            }

            // Stack order puts the last pushed fragment (the leftmost word) first, so the colour
            // matched first ends up last in the array.
            fragments = result.ToArray();
            return true;
        }

        /// <summary>
        /// Mixes two colours together in in a sinusoidal manner, which is to say CIE2006 lightness corrected space (i.e. perceptually linear).
        /// </summary>
        /// <param name="a">First colour.</param>
        /// <param name="b">Second colour.</param>
        /// <returns>Resulting colour.</returns>
        public static Eto.Drawing.Color MixColours(Eto.Drawing.Color a, Eto.Drawing.Color b)
        {
            // Both colours are converted to sinusoidal components before averaging and back
            // afterwards.
            a.Rgb_Sinusoidal(out double Ah, out double As, out double Al);
            b.Rgb_Sinusoidal(out double Bh, out double Bs, out double Bl);

            // find the midpoint between a and b in sinusoidal space, (factors of 0.5 are needed to average)
            var Ch = 0.5 * Ah + 0.5 * Bh;
            var Cs = 0.5 * As + 0.5 * Bs;
            var Cl = 0.5 * Al + 0.5 * Bl;

            // create a colour out of those values
            return Extensions.ColourExtensionMethods.Sinusoidal_Rgb(Ch, Cs, Cl);
        }

        /// <summary>
        /// Applies a naive understanding of certain adjectives to a colour, reinterpreting it as another colour in perceptually linear colour space.
        /// </summary>
        /// <param name="colour">The colour to which to apply the adjectives.</param>
        /// <param name="adjective">The adjective to apply.</param>
        /// <returns>The result of the consideration</returns>
        public static Eto.Drawing.Color ApplyAdjective(Eto.Drawing.Color colour, ColourAdjective adjective)
        {
            // These adjectives return directly and never reach the HSL adjustments below.
            switch (adjective)
            {
                // Warm and hot move towards the same orange target, hot by twice the amount. Cool
                // and cold work the same way towards a blue target.
                case ColourAdjective.Warm:
                    return colour.MoveTo(new Eto.Drawing.Color(1.0f, 0.3f, 0.0f, 1.0f), 0.15f);
                case ColourAdjective.Hot:
                    return colour.MoveTo(new Eto.Drawing.Color(1.0f, 0.3f, 0.0f, 1.0f), 0.3f);
                case ColourAdjective.Cool:
                    return colour.MoveTo(new Eto.Drawing.Color(0.0f, 0.2f, 1.0f, 1.0f), 0.1f);
                case ColourAdjective.Cold:
                    return colour.MoveTo(new Eto.Drawing.Color(0.0f, 0.2f, 1.0f, 1.0f), 0.2f);
                case ColourAdjective.Negative:
                    // Only r, g and b are inverted; alpha is kept.
                    return new Eto.Drawing.Color(1.0f - colour.R, 1.0f - colour.G, 1.0f - colour.B, colour.A);
                case ColourAdjective.Antipodal:
                    Rgb_Hsp(colour.R, colour.G, colour.B, out float hue, out float sat, out float lum);
                    // The opposite hue is taken in perceptually adjusted HSP hue, not raw HSL hue,
                    // and wrapped back into 0–360.
                    hue = Maths.Wrap(hue + 180f, 0f, 360.0f);
                    Hsp_Rgb(hue, sat, lum, out float r, out float g, out float b);
                    return new Eto.Drawing.Color(r, g, b, colour.A);
            }

            // The adjectives below all work in HSL. Any value the switches do not name returns the
            // colour unchanged.
            var hsl = new Eto.Drawing.ColorHSL(colour);
            switch (adjective)
            {
                case ColourAdjective.None:
                    return colour;

                // Lightness, washed out
                case ColourAdjective.Light:
                    // The lightness is first clamped to at least 0.1 and then raised to the 0.3
                    // power. For example, L = 0.5 becomes 0.5^0.3 ≈ 0.81.
                    MinLum(0.1, 1.0);
                    MaxLum(0.3, 1.0);
                    break;

                // Lightness, high saturation
                case ColourAdjective.Bright:
                case ColourAdjective.Brilliant:
                    MinLum(0.2, 1.0);
                    MaxLum(0.5, 1.0);
                    MaxSat(0.75, 1.0);
                    break;

                // darkness, washed-out
                case ColourAdjective.Dim:
                    MaxSat(1.0, 0.7);
                    MaxLum(1.0, 0.9);
                    break;

                // darkness, high saturation
                case ColourAdjective.Dark:
                    MaxSat(0.8, 0.8);
                    // An exponent above 1 darkens: L = 0.5 gives 0.5^1.5 × 0.7 ≈ 0.25.
                    MaxLum(1.5, 0.7);
                    break;

                case ColourAdjective.Deep:
                    MinLum(0.0, 0.9);
                    MaxLum(1.5, 1.0);
                    MaxSat(0.3, 1.0);
                    break;

                // grey, extreme
                case ColourAdjective.Dull:
                    // Lightness moves halfway towards mid grey: L = 0.2 becomes 0.35 and L = 0.9
                    // becomes 0.7.
                    hsl.L += 0.5f * (0.5f - hsl.L);
                    MaxSat(1.3, 0.6);
                    break;

                // lightness, lowish saturation
                case ColourAdjective.Faint:
                    MinLum(0.4, 1.0);
                    MaxLum(0.25, 1.0);
                    break;


                case ColourAdjective.Pale:
                case ColourAdjective.Dusty:
                case ColourAdjective.Pastel:
                    MinLum(0.2, 1.0);
                    MaxLum(0.5, 1.0);
                    MaxSat(1.0, 0.7);
                    break;

                case ColourAdjective.Loud:
                    MaxSat(0.4, 1.0);
                    MaxLum(0.8, 1.0);
                    break;

                // saturation, high lightness
                case ColourAdjective.Strong:
                case ColourAdjective.Intense:
                    // A saturation exponent below 1 raises saturation: S = 0.5 gives 0.5^0.35 ≈
                    // 0.78.
                    MaxSat(0.35, 1.0);
                    break;

                // saturation, high lightness
                case ColourAdjective.Vivid:
                case ColourAdjective.Vibrant:
                    MaxSat(0.5, 1.0);
                    break;

                // no match
                default:
                    return colour;
            }

            return (Eto.Drawing.Color)hsl;

            // raise the saturation to the power γ and scale it by φ
            void MaxSat(double γ, double φ = 1.0)
            {
                // Clipping after the power and scale keeps saturation inside 0–1 when φ or the
                // input would push it past 1.
                hsl.S = (float)Math.Pow(hsl.S, γ) * (float)φ;
                hsl.S = hsl.S.Clip(0f, 1f);
            }

            // raise the lightness to the power γ and scale it by φ
            void MaxLum(double γ, double φ = 1.0)
            {
                hsl.L = (float)Math.Pow(hsl.L, γ) * (float)φ;
                hsl.L = hsl.L.Clip(0f, 1f);
            }

            // limit the lightness to the range α to β
            void MinLum(double α, double β)
            {
                // This only clamps the lightness; values already inside α–β are left as they are.
                hsl.L = hsl.L.Clip((float)α, (float)β);
            }
        }
        #endregion
    }
}
