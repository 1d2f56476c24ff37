using System;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Allows for mixing of several colours into a single colour, by summing the RGB or RGBA channels in linear
    /// or standard colour space, and then dividing the new RGB by the cumulative weight of all colours. The RGBA
    /// quadruple are returned in standard colour space as a new colour.
    /// </summary>
    public class ColourMixture
    {
        private float _r;
        private float _g;
        private float _b;
        private float _a;
        /// <summary>
        /// These hold running sums of channel times weight, plus the total weight, so the result is
        /// a weighted mean.
        /// </summary>
        private float _w;

        /// <summary>
        /// Creates a new instance of <see cref="ColourMixture"/>.
        /// </summary>
        /// <param name="linearise">True if the colours are to be added in linear colour space, false if they
        /// are to be added in standard (2.2) space.</param>
        public ColourMixture(bool linearise) => Linearise = linearise;

        /// <summary>
        /// Gets a value indicating whether these colours are to be added in linear colour space (true) or
        /// standard colour space (false).
        /// </summary>
        public bool Linearise { get; }

        /// <summary>
        /// Returns the final colour in standard colour space, computed by dividing the R, G, and B, and A channels
        /// by the weight. Returns transparent if no weight was added.
        /// </summary>
        public Eto.Drawing.Color Result
        {
            get
            {
                var weight = _w;
                // With no weight added, division would give NaN, so transparent is returned
                // instead.
                if(weight.Equals(0))
                    return Eto.Drawing.Colors.Transparent;

                // For example, red with weight 1 and blue with weight 3 mixed in standard space
                // give r = 0.25 and b = 0.75.
                var r = _r / _w;
                var g = _g / _w;
                var b = _b / _w;
                var a = _a / _w;
                // Only RGB goes back from linear to standard. Alpha is averaged as is.
                if(Linearise)
                    ColourConversions.RgbLinear_RgbStandard(r, g, b, out r, out g, out b);
                return new Eto.Drawing.Color(r, g, b, a);
            }
        }

        /// <summary>
        /// Add a single colour to the mixture.
        /// </summary>
        /// <param name="rgb">The colour to add to the mixture</param>
        /// <param name="weight">The weight in domain [0, inf] of the given colour, 0 being no
        /// weight at all, and inf being total weight.</param>
        public void Add(Eto.Drawing.Color rgb, float weight)
        {
            var r = rgb.R;
            var g = rgb.G;
            var b = rgb.B;
            var a = rgb.A;
            // Alpha is never linearised, only the three colour channels.
            if(Linearise)
                ColourConversions.RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
            _r += r * weight;
            _g += g * weight;
            _b += b * weight;
            _a += a * weight;
            _w += weight;
        }
    }
}
