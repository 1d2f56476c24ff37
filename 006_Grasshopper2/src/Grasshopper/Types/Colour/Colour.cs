using System;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Defines a colour type whose channels are expressed in one of several colour spaces, together with
    /// an alpha value. It is safe to implicitly cast an Eto or System.Drawing colour to this type.
    /// </summary>
    [IoId("00000000-c3b4-48fe-9367-bb4402cf6471")]
    public partial class Colour : IStorable, IEquatable<Colour>
    {
        /// <summary>
        /// Raw channel storage. Meaning depends on Space: for example hue in degrees for the Hsl
        /// family, and K or special id in the fourth slot.
        /// </summary>
        private readonly double _0;
        private readonly double _1;
        private readonly double _2;
        private readonly double _3;

        /// <summary>
        /// Initialises a new instance of <see cref="Colour"/> with a preset space, channel values, and alpha value.
        /// </summary>
        internal Colour(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            Space = space;
            _0 = c0;
            _1 = c1;
            _2 = c2;
            _3 = c3;
            // Only alpha is clipped. Channel values are stored as given, so arithmetic results
            // outside 0 to 1 survive until ToEto.
            Alpha = alpha.Clip(0.0f, 1.0f);
        }

        public static implicit operator Colour(Eto.Drawing.Color eto) => FromEto(eto);
        public static implicit operator Colour(System.Drawing.Color gdi) => FromGdi(gdi);
        #region Construction

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> from an Eto colour. Special colours yield a
        /// <see cref="Space.Icon"/> instance, all others a <see cref="Space.Rgb"/> instance.
        /// </summary>
        /// <param name="colour">The Eto colour to convert</param>
        public static Colour FromEto(Eto.Drawing.Color colour)
        {
            // Eto colours that match a special colour become Icon instances rather than RGB, so
            // their identity survives conversion back.
            var special = colour.TryParseSpecialColour();
            if(special != SpecialColour.None)
                return FromSpecial(special);
            return FromRgb(colour.R, colour.G, colour.B, colour.A);
        }

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> from a system colour.
        /// </summary>
        /// <param name="colour">The Gdi colour to convert</param>
        public static Colour FromGdi(System.Drawing.Color colour) => FromEto(colour.ToEto());

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Rgb"/> space.
        /// </summary>
        /// <param name="red">R in domain 0.0 to 1.0</param>
        /// <param name="green">G in domain 0.0 to 1.0</param>
        /// <param name="blue">B in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromRgb(double red, double green, double blue, float alpha = 1.0f) =>
            new Colour(Space.Rgb, red, green, blue, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.RgbLinear"/> space.
        /// </summary>
        /// <param name="red">R in domain 0.0 to 1.0</param>
        /// <param name="green">G in domain 0.0 to 1.0</param>
        /// <param name="blue">B in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromRgbLinear(double red, double green, double blue, float alpha = 1.0f) =>
            new Colour(Space.RgbLinear, red, green, blue, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Hsl"/> space.
        /// </summary>
        /// <param name="hue">H in domain 0 to 360, otherwise cycle</param>
        /// <param name="saturation">S in domain 0.0 to 1.0</param>
        /// <param name="luminance">L in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromHsl(double hue, double saturation, double luminance, float alpha = 1.0f) =>
            new Colour(Space.Hsl, hue, saturation, luminance, 0, alpha);

        
        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Hsv"/> space.
        /// </summary>
        /// <param name="hue">H in domain 0 to 360, otherwise cycle</param>
        /// <param name="saturation">S in domain 0.0 to 1.0</param>
        /// <param name="value">V in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromHsv(double hue, double saturation, double value, float alpha = 1.0f) =>
            new Colour(Space.Hsv, hue, saturation, value, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Hsp"/> space.
        /// </summary>
        /// <param name="hue">H in domain 0 to 360, otherwise cycle</param>
        /// <param name="saturation">S in domain 0.0 to 1.0</param>
        /// <param name="luminance">P in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromHsp(double hue, double saturation, double luminance, float alpha = 1.0f) =>
            new Colour(Space.Hsp, hue, saturation, luminance, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Cmy"/> space.
        /// </summary>
        /// <param name="cyan">C in domain 0.0 to 1.0</param>
        /// <param name="magenta">M in domain 0.0 to 1.0</param>
        /// <param name="yellow">Y in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromCmy(double cyan, double magenta, double yellow, float alpha = 1.0f) =>
            new Colour(Space.Cmy, cyan, magenta, yellow, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Cmyk"/> space.
        /// </summary>
        /// <param name="cyan">C in domain 0.0 to 1.0</param>
        /// <param name="magenta">M in domain 0.0 to 1.0</param>
        /// <param name="yellow">Y in domain 0.0 to 1.0</param>
        /// <param name="key">K in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromCmyk(double cyan, double magenta, double yellow, double key, float alpha = 1.0f) =>
            new Colour(Space.Cmyk, cyan, magenta, yellow, key, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Xyz"/> space.
        /// </summary>
        /// <param name="x">X in domain 0.0 to 1.0</param>
        /// <param name="y">Y in domain 0.0 to 1.0</param>
        /// <param name="z">Z in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromXyz(double x, double y, double z, float alpha = 1.0f) =>
            new Colour(Space.Xyz, x, y, z, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Yxy"/> space.
        /// </summary>
        /// <param name="Y">Y in domain 0.0 to 1.0</param>
        /// <param name="x">x in domain 0.0 to 1.0</param>
        /// <param name="y">y in domain 0.0 to 1.0</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromYxy(double Y, double x, double y, float alpha = 1.0f) =>
            new Colour(Space.Yxy, Y, x, y, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/> in <see cref="Space.Lab"/> space.
        /// </summary>
        /// <param name="L">L in domain 0.0 to 1.0</param>
        /// <param name="a">a in some range</param>
        /// <param name="b">b in some range</param>
        /// <param name="alpha">A in domain 0.0 to 1.0</param>
        public static Colour FromLab(double L, double a, double b, float alpha = 1.0f) =>
            new Colour(Space.Lab, L, a, b, 0, alpha);

        /// <summary>
        /// Creates a new instance of <see cref="Colour"/>. The <see cref="Space"/> of the returned instance would be
        /// <see cref="Space.Icon"/>, with full opacity.
        /// </summary>
        /// <param name="specialColour">The special colour, which may not be <see cref="SpecialColour.None"/></param>
        /// <remarks>
        /// This method should never return a <see cref="Space.Rgb"/>, <see cref="Space.RgbLinear"/>,
        /// <see cref="Space.Cmy"/>,  or <see cref="Space.Cmyk"/> instance. It should always return a
        /// <see cref="Space.Icon"/> instance for this <paramref name="specialColour"/> type.
        /// </remarks>
        public static Colour FromSpecial(SpecialColour specialColour)
        {
            if(specialColour == SpecialColour.None)
                throw new ArgumentException($"The {nameof(specialColour)} argument may not be '{nameof(SpecialColour.None)}'.");
            // The special id is stored in the fourth channel, the one ToEto, ToString and
            // WithSpace read it back from.
            return new Colour(Space.Icon, 0, 0, 0, (int) specialColour, alpha: 1);
        }
        #endregion

        #region Serialisation

        /// <summary>
        /// Constructs a new instance of <see cref="Colour"/> from the channels, alpha and space stored in a reader.
        /// </summary>
        /// <param name="reader"></param>
        public Colour(IReader reader)
        {
            // Values are read by name, matching the names written in Store. Alpha is not clipped
            // on this path, unlike the internal constructor.
            _0 = reader.Number64(new Name("Channel", 0));
            _1 = reader.Number64(new Name("Channel", 1));
            _2 = reader.Number64(new Name("Channel", 2));
            _3 = reader.Number64(new Name("Channel", 3));
            Alpha = reader.Number32((Name) "Alpha");
            Space = (Space) reader.Integer32((Name) "Space");
        }

        /// <inheritdoc />
        void IStorable.Store(IWriter writer)
        {
            // Always writes all four channels and the space, whatever the space, so the reader
            // constructor can restore any instance.
            writer.Number64(new Name("Channel", 0), _0);
            writer.Number64(new Name("Channel", 1), _1);
            writer.Number64(new Name("Channel", 2), _2);
            writer.Number64(new Name("Channel", 3), _3);
            writer.Number32((Name) "Alpha", Alpha);
            writer.Integer32((Name) "Space", (int) Space);
        }
        #endregion

        #region Equality members and operators

        /// <inheritdoc />
        /// <returns>True if the <see cref="Space"/> and all colour channels are equal, false otherwise</returns>
        public static bool operator ==(Colour a, Colour b)
        {
            if(ReferenceEquals(a, b))
                return true;
            if(a is null || b is null)
                return false;
            // Colours are compared in their own spaces, so the same visible colour held in two
            // different spaces is not equal.
            if(a.Space != b.Space)
                return false;
            if(a.Alpha != b.Alpha)
                return false;
            // Only the channels in use are compared. A leftover fourth channel in a three-channel
            // space does not affect equality.
            for(var i = 0; i < a.ChannelCount; ++i)
                if(a[i] != b[i])
                    return false;
            return true;
        }

        /// <inheritdoc />
        public static bool operator !=(Colour a, Colour b)
        {
            if(ReferenceEquals(a, b))
                return false;

            if(a is null || b is null)
                return true;

            if(a.Space != b.Space)
                return true;

            if(a.Alpha != b.Alpha)
                return true;

            for(var i = 0; i < a.ChannelCount; ++i)
                if(a[i] != b[i])
                    return true;

            return false;
        }

        /// <summary>
        /// Returns a new colour value achieved by adding <paramref name="b"/> to <paramref name="a"/>. Not
        /// commutative. The resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator +(Colour a, Colour b)
        {
            // Colour-to-colour arithmetic works in standard RGB on the first three channels.
            // Results are not clipped, so sums above 1 or negative differences are kept.
            var A = a.WithSpace(Space.Rgb);
            var B = b.WithSpace(Space.Rgb);
            var c0 = A[0] + B[0];
            var c1 = A[1] + B[1];
            var c2 = A[2] + B[2];
            return new Colour(Space.Rgb, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Returns a new colour value achieved by subtracting <paramref name="b"/> from <paramref name="a"/>. Not
        /// commutative. The resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator -(Colour a, Colour b)
        {
            var A = a.WithSpace(Space.Rgb);
            var B = b.WithSpace(Space.Rgb);
            var c0 = A[0] - B[0];
            var c1 = A[1] - B[1];
            var c2 = A[2] - B[2];
            return new Colour(Space.Rgb, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Returns a new colour value achieved by multipying <paramref name="b"/> with <paramref name="a"/>.
        /// Commutative. The resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator *(Colour a, Colour b)
        {
            var A = a.WithSpace(Space.Rgb);
            var B = b.WithSpace(Space.Rgb);
            var c0 = A[0] * B[0];
            var c1 = A[1] * B[1];
            var c2 = A[2] * B[2];
            return new Colour(Space.Rgb, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Returns a new colour value achieved by screening <paramref name="a"/> with <paramref name="b"/>.
        /// The resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator /(Colour a, Colour b)
        {
            var A = a.WithSpace(Space.Rgb);
            var B = b.WithSpace(Space.Rgb);
            // Screen blend, for example 0.5 with 0.5 gives 1 - 0.5 * 0.5 = 0.75.
            var c0 = 1.0 - ((1.0 - A[0]) * (1.0 - B[0]));
            var c1 = 1.0 - ((1.0 - A[1]) * (1.0 - B[1]));
            var c2 = 1.0 - ((1.0 - A[2]) * (1.0 - B[2]));
            return new Colour(Space.Rgb, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Adds <paramref name="b"/> to all channels of <paramref name="a"/>. Not commutative. The resulting
        /// colour will have the alpha value of the first argument.
        /// </summary>
        public static Colour operator +(Colour a, double b)
        {
            // Scalar arithmetic works in linear RGB, unlike the colour-to-colour operators, which
            // use standard RGB. The result stays in RgbLinear space.
            var A = a.WithSpace(Space.RgbLinear);
            var c0 = A[0] + b;
            var c1 = A[1] + b;
            var c2 = A[2] + b;
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Returns a new colour value achieved by subtracting each channel in <paramref name="a"/> by
        /// <paramref name="b"/>. Not commutative. The resulting colour will have the same alpha
        /// value as the first colour.
        /// </summary>
        public static Colour operator -(Colour a, double b)
        {
            var A = a.WithSpace(Space.RgbLinear);
            var c0 = A[0] - b;
            var c1 = A[1] - b;
            var c2 = A[2] - b;
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Multiplies all channels in <paramref name="a"/> with <paramref name="b"/>. Commutative. The
        /// resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator *(Colour a, double b)
        {
            var A = a.WithSpace(Space.RgbLinear);
            var c0 = A[0] * b;
            var c1 = A[1] * b;
            var c2 = A[2] * b;
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Screens all channels of <paramref name="a"/> with <paramref name="b"/>. The
        /// resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator /(Colour a, double b)
        {
            var A = a.WithSpace(Space.RgbLinear);
            // Screening with a scalar of 1 gives 1 in every channel, and 0 leaves the channels
            // unchanged.
            var c0 = 1.0 - ((1.0 - A[0]) * (1.0 - b));
            var c1 = 1.0 - ((1.0 - A[1]) * (1.0 - b));
            var c2 = 1.0 - ((1.0 - A[2]) * (1.0 - b));
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, A.Alpha);
        }

        /// <summary>
        /// Adds <paramref name="a"/> to each channel of <paramref name="b"/>. Commutative. The
        /// resulting colour will have the same alpha value as the second colour.
        /// </summary>
        public static Colour operator +(double a, Colour b)
        {
            var B = b.WithSpace(Space.RgbLinear);
            var c0 = a + B[0];
            var c1 = a + B[1];
            var c2 = a + B[2];
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, B.Alpha);
        }

        /// <summary>
        /// Subtracts each channel of <paramref name="b"/> from <paramref name="a"/>. Not commutative.
        /// The resulting colour will have the same alpha value as the second colour.
        /// </summary>
        public static Colour operator -(double a, Colour b)
        {
            var B = b.WithSpace(Space.RgbLinear);
            var c0 = a - B[0];
            var c1 = a - B[1];
            var c2 = a - B[2];
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, B.Alpha);
        }

        /// <summary>
        /// Multiplies all channels of <paramref name="b"/> with <paramref name="a"/>.
        /// Commutative. The resulting colour will have the same alpha value as the second colour.
        /// </summary>
        public static Colour operator *(double a, Colour b)
        {
            var B = b.WithSpace(Space.RgbLinear);
            var c0 = a * B[0];
            var c1 = a * B[1];
            var c2 = a * B[2];
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, B.Alpha);
        }

        /// <summary>
        /// Screens each channel of <paramref name="b"/> with <paramref name="a"/>.
        /// The resulting colour will have the same alpha value as the second colour.
        /// </summary>
        public static Colour operator /(double a, Colour b)
        {
            var B = b.WithSpace(Space.RgbLinear);
            var c0 = 1.0 - ((1.0 - a) * (1.0 - B[0]));
            var c1 = 1.0 - ((1.0 - a) * (1.0 - B[1]));
            var c2 = 1.0 - ((1.0 - a) * (1.0 - B[2]));
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, B.Alpha);
        }

        /// <summary>
        /// Negates all channels of <paramref name="a"/>.
        /// The resulting colour will have the same alpha value as the first colour.
        /// </summary>
        public static Colour operator -(Colour a)
        {
            var A = a.WithSpace(Space.RgbLinear);
            var c0 = -A[0];
            var c1 = -A[1];
            var c2 = -A[2];
            return new Colour(Space.RgbLinear, c0, c1, c2, 0, A.Alpha);
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Colour colour && Equals(colour);

        /// <inheritdoc />
        public bool Equals(Colour other)
        {
            // This goes through operator ==, which handles null without recursion.
            if(other == null)
                return false;
            if(Space != other.Space)
                return false;
            for(var i = 0; i < ChannelCount; i++)
                if(!this[i].Equals(other[i]))
                    return false;
            if(!Alpha.Equals(other.Alpha))
                return false;
            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode() => ToString().GetHashCode();
        #endregion

        /// <summary>
        /// Gets the colour space.
        /// </summary>
        public Space Space { get; }

        #region Convert to other colour types
        /// <summary>
        /// Converts this colour into an Eto colour, clipping the RGB and alpha values to the 0 to 1 domain.
        /// </summary>
        public Eto.Drawing.Color ToEto()
        {
            // Icon colours map straight to their special Eto colour, ignoring the stored alpha and
            // the first three channels.
            if(Space == Space.Icon)
                return ((SpecialColour) ((int) _3)).ToEto();

            var rgb = WithSpace(Space.Rgb);
            // Out-of-range channels left by arithmetic are clipped only here, at output.
            var m = (float) rgb[0].Clip(0, 1);
            var n = (float) rgb[1].Clip(0, 1);
            var o = (float) rgb[2].Clip(0, 1);
            var a = Alpha.Clip(0, 1);
            return new Eto.Drawing.Color(m, n, o, a);
        }
        #endregion

        /// <summary>
        /// Returns the format as this regardless of space. Some formats work like this:
        /// 
        /// Rgb: rgb(r, g, b)
        /// RgbLinear: rgbl(r, g, b)
        /// Hsl: hsl(h, s, l)
        /// Hsv: hsv(h, s, v)
        /// Hsp: hsp(h, s, p)
        /// Cmy: cmy(c, m, y)
        /// Cmyk: cmyk(c, m, y, k)
        /// Xyz: xyz(x, y, z)
        /// Yxy: yxy(y, x, y)
        /// Lab: lab(l, a, b)
        /// Icon: special
        /// </summary>
        public override string ToString()
        {
            var arg = new[] {_0, _1, _2, _3};
            var a = string.Empty;
            // Alpha appears only when below 1, for example 0.5 gives " 50%".
            if(Alpha < 1)
                a = $" {Alpha * 100:0}%";
            return Space switch
            {
                Space.Rgb => $"rgb({arg[0]:0.000}, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.RgbLinear => $"rgbl({arg[0]:0.000}, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Hsl => $"hsl({arg[0]:0}°, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Hsv => $"hsv({arg[0]:0}°, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Hsp => $"hsp({arg[0]:0}°, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Cmy => $"cmy({100d * arg[0]:0}%, {100d * arg[1]:0}%, {100d * arg[2]:0}%)" + a,
                Space.Cmyk => $"cmyk({100d * arg[0]:0}%, {100d * arg[1]:0}%, {100d * arg[2]:0}%, {100d * arg[3]:0}%)" + a,
                Space.Lab => $"lab({arg[0]:0}%, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Xyz => $"xyz({arg[0]:0.000}, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Yxy => $"yxy({arg[0]:0}%, {arg[1]:0.000}, {arg[2]:0.000})" + a,
                Space.Icon => ((SpecialColour) ((int) _3)).UiName(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Tries to return the same as <see cref="ToString"/>, but may return a more human-readable string
        /// if this colour is a named colour.
        /// </summary>
        public string ToNamedString() => ToNamedString(NamedPalette.StandardCorePalette,
            NamedPalette.OpenColorPalette, NamedPalette.X11Palette);

        /// <summary>
        /// Tries to return the same as <see cref="ToString"/>, but may return a more human-readable string
        /// if this colour is a named colour in a specific named palette.
        /// </summary>
        public string ToNamedString(params NamedPalette[] palettes)
        {
            // Name lookup applies only to Rgb-space instances. The first palette whose found entry
            // matches the Eto colour exactly wins, and null palettes are skipped.
            if(Space == Space.Rgb && !palettes.IsNullOrEmpty())
            {
                var colour = ToEto();
                foreach(var palette in palettes)
                {
                    if(palette == null) continue;
                    var nc = palette.Find(colour);
                    // Find may return a non-exact entry, so only an exact colour match is accepted
                    // as the name.
                    if(nc?.Colour.Equals(colour) == true)
                        return nc.Name;
                }
            }
            return ToString();
        }
    }
}
