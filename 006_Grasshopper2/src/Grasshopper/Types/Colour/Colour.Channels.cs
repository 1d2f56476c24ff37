/*
 * Reads a colour's four raw channels and builds changed copies: a new alpha, new channels, or the
 * same colour in another space. Each result is a new immutable Colour, or this instance when
 * nothing would change. Space conversion uses standard RGB as a hub. Each source space is turned
 * into RGB by its own helper, and WithSpaceFromRgb then produces the target. Lab and Yxy go
 * through Xyz first, and Xyz reaches the remaining spaces through RGB. Icon colours keep their
 * special-colour id in the fourth channel, and most conversions pass that channel through, so the
 * id can be found again when converting back to Icon.
 */
using System;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Colour
{
    /// <inheritdoc />
    public partial class Colour : IEquatable<Colour>
    {
        /// <summary>
        /// Gets the number of channels in the current <see cref="Space"/>.
        /// </summary>
        public int ChannelCount => Space == Space.Cmyk || Space == Space.Icon ? 4 : 3;

        /// <summary>
        /// Gets the colour channel at an index.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">The <paramref name="index"/> is not within 0 and 3, inclusive.</exception>
        public double this[int index]
        {
            get
            {
                // Indices 0 to 3 can always be read, whatever ChannelCount says. For three-channel
                // spaces, index 3 returns whatever fourth value was stored, such as a
                // special-colour id carried through a conversion.
                switch(index)
                {
                    case < 0:
                        throw new IndexOutOfRangeException("Channel index may not be negative.");
                    case 0:
                        return _0;
                    case 1:
                        return _1;
                    case 2:
                        return _2;
                    case 3:
                        return _3;
                    default:
                        throw new IndexOutOfRangeException("Channel index may not exceed 3.");
                }
            }
        }
        #region Alpha channel
        /// <summary>
        /// Gets the alpha value. The domain of this value is within 0 and 1, inclusive, where 0 means total
        /// transparency and 1 means total opacity.
        /// </summary>
        public float Alpha { get; }

        /// <summary>
        /// Creates an instance of <see cref="Colour"/> identical to this one, but with a different alpha
        /// value. If the new alpha value is equal to the old one, returns this instance instead.
        /// </summary>
        /// <param name="newAlpha">Alpha value between 0 and 1, inclusive</param>
        public Colour WithAlpha(float newAlpha)
        {
            // Clipping happens before the comparison, so an out-of-range request that clips to the
            // current value returns this instance. For example, with Alpha 1, WithAlpha(1.5f)
            // clips to 1 and returns this.
            newAlpha = newAlpha.Clip(0, 1);
            if(Alpha.Equals(newAlpha))
                return this;
            // The fourth channel is copied as well, so an Icon colour keeps its special id.
            return new Colour(Space, _0, _1, _2, _3, newAlpha);
        }
        #endregion

        /// <summary>
        /// Creates an instance of <see cref="Colour"/> identical to this one, but with different colour channels. The
        /// current alpha value is used for the new instance.
        /// </summary>
        /// <param name="channels">New channel values. Either 3 or 4 values (RGB or RGBK)</param>
        public Colour WithChannels(params double[] channels)
        {
            // Values are taken as given in the current Space, with no conversion or clipping.
            // Fewer than three values throws IndexOutOfRangeException. Any length other than 4
            // sets the fourth channel to 0, so WithChannels(0.2, 0.4, 0.6) on a Cmyk colour gives
            // K = 0.
            var m = channels[0];
            var n = channels[1];
            var o = channels[2];
            var p = channels.Length == 4 ? channels[3] : 0;
            return new Colour(Space, m, n, o, p, Alpha);
        }

        /// <summary>
        /// Convert the current colour to a new colour space, keeping the alpha value intact.
        /// </summary>
        /// <param name="targetSpace">The space to convert colour channels to</param>
        /// <exception cref="IndexOutOfRangeException">The <see cref="Space"/> value is unknown.</exception>
        public Colour WithSpace(Space targetSpace)
        {
            // A same-space request returns this instance. This also means the Icon-to-Rgb path
            // below returns its intermediate RGB colour directly instead of converting it again.
            if(Space == targetSpace)
                return this;

            if(Space == Space.Icon)
            {
                // Icon colours store their special id in the fourth channel. The cast to int
                // truncates any fractional part.
                var specialId = (int) _3;
                if(Enum.IsDefined(typeof(SpecialColour), specialId))
                {
                    var special = (SpecialColour) specialId;
                    if(special != SpecialColour.None)
                    {
                        var uiColour = special.UiColour();
                        // The special colour's UI RGB becomes the channels at full opacity, and
                        // the Icon colour's own alpha is ignored. The id stays in the fourth
                        // channel, so converting back to Icon can find it through the check below.
                        var colour = new Colour(Space.Rgb, uiColour.R, uiColour.G, uiColour.B, specialId, 1f);
                        return colour.WithSpace(targetSpace);
                    }
                }
                // An undefined or None id falls back to reading the stored channels and alpha
                // directly as RGB.
                return new Colour(Space.Rgb, _0, _1, _2, _3, Alpha).WithSpace(targetSpace);
            }
            if(targetSpace == Space.Icon)
            {
                // A defined, non-None id in the fourth channel, for example one carried over from
                // an earlier Icon conversion, takes priority over matching the visible RGB.
                if(Enum.IsDefined(typeof(SpecialColour), (int) _3))
                {
                    var special = (SpecialColour) ((int) _3);
                    if(special != SpecialColour.None)
                        return FromSpecial(special);
                }
                // Otherwise the colour is rendered to Eto RGB and matched against the special
                // colours. A colour that matches none becomes the Error special colour, so an Icon
                // target always produces an Icon instance.
                var givenSpecial = ToEto().TryParseSpecialColour();
                if(givenSpecial != SpecialColour.None)
                    return FromSpecial(givenSpecial);

                return FromSpecial(SpecialColour.Error);
            }

            // Every source space passes its raw channels and alpha to its own helper. Each helper
            // converts to a hub space (RGB, or Xyz for Lab and Yxy) and hands off to the hub's
            // converter. Icon was handled above, so any other unlisted space throws.
            return Space switch
            {
                Space.Rgb => WithSpaceFromRgb(targetSpace, _0, _1, _2, _3, Alpha),
                Space.RgbLinear => WithSpaceFromRgbLinear(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Cmy => WithSpaceFromCmy(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Cmyk => WithSpaceFromCmyk(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Hsl => WithSpaceFromHsl(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Hsv => WithSpaceFromHsv(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Hsp => WithSpaceFromHsp(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Xyz => WithSpaceFromXyz(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Lab => WithSpaceFromLab(targetSpace, _0, _1, _2, _3, Alpha),
                Space.Yxy => WithSpaceFromYxy(targetSpace, _0, _1, _2, _3, Alpha),
                _ => throw new IndexOutOfRangeException($"Unknown colour space: {Space}")
            };
        }

        /// <summary>
        /// This is the last step of every conversion: it takes standard RGB channels and converts
        /// them to the target. The Cmyk target replaces the fourth channel with the computed K, and
        /// every other target passes c3 through unchanged. Lab and Yxy are reached by chaining
        /// through Xyz. Any unlisted target, including Icon, throws.
        /// </summary>
        private static Colour WithSpaceFromRgb(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            switch(space)
            {
                case Space.Rgb:
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.RgbLinear:
                    ColourConversions.RgbStandard_RgbLinear(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Cmy:
                    ColourConversions.Rgb_Cmy(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Cmyk:
                    ColourConversions.Rgb_Cmyk(c0, c1, c2, out c0, out c1, out c2, out var k);
                    return new Colour(space, c0, c1, c2, k, alpha);
                case Space.Hsl:
                    ColourConversions.Rgb_Hsl(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Hsv:
                    ColourConversions.Rgb_Hsv(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Hsp:
                    ColourConversions.Rgb_Hsp(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Xyz:
                    ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Lab:
                    ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
                    ColourConversions.Xyz_Lab(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Yxy:
                    ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
                    ColourConversions.Xyz_Yxy(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                default:
                    throw new IndexOutOfRangeException($"Unknown colour space: {space}");
            }
        }

        /// <summary>
        /// Linear RGB is first brought back to standard RGB, because the RGB hub expects standard
        /// values.
        /// </summary>
        private static Colour WithSpaceFromRgbLinear(Space space, double c0, double c1, double c2, double c3,
            float alpha)
        {
            ColourConversions.RgbLinear_RgbStandard(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
        }

        private static Colour WithSpaceFromCmy(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Cmy_Rgb(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
        }

        /// <summary>
        /// K is used up by Cmyk_Rgb, and the fourth channel is then set to 0 so the old K is not
        /// carried into a three-channel result.
        /// </summary>
        private static Colour WithSpaceFromCmyk(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Cmyk_Rgb(c0, c1, c2, c3, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, 0, alpha);
        }

        private static Colour WithSpaceFromHsv(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Hsv_Rgb(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
        }

        private static Colour WithSpaceFromHsl(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Hsl_Rgb(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
        }

        private static Colour WithSpaceFromHsp(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Hsp_Rgb(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
        }

        /// <summary>
        /// Xyz works as a second hub. Xyz, Lab and Yxy targets stay within this switch, so Lab to
        /// Yxy goes Lab → Xyz → Yxy without passing through RGB. Every other target goes Xyz → RGB
        /// → target.
        /// </summary>
        private static Colour WithSpaceFromXyz(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            switch(space)
            {
                case Space.Xyz:
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Lab:
                    ColourConversions.Xyz_Lab(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                case Space.Yxy:
                    ColourConversions.Xyz_Yxy(c0, c1, c2, out c0, out c1, out c2);
                    return new Colour(space, c0, c1, c2, c3, alpha);
                default:
                    ColourConversions.Xyz_Rgb(c0, c1, c2, out c0, out c1, out c2);
                    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
            }
        }

        /// <summary>
        /// Lab is converted to Xyz and then routed through the Xyz hub, so Lab to Rgb takes the
        /// path Lab → Xyz → Rgb.
        /// </summary>
        private static Colour WithSpaceFromLab(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Lab_Xyz(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromXyz(space, c0, c1, c2, c3, alpha);
        }

        private static Colour WithSpaceFromYxy(Space space, double c0, double c1, double c2, double c3, float alpha)
        {
            ColourConversions.Yxy_Xyz(c0, c1, c2, out c0, out c1, out c2);
            return WithSpaceFromXyz(space, c0, c1, c2, c3, alpha);
        }
    }
}
