using System.Linq;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Words that shift a colour along lightness, saturation or temperature, as each member's
    /// reference shows; the last two act on hue.
    /// </summary>
    public enum ColourAdjective
    {
        /// <summary>
        /// The first value, so it is the default for an unset ColourAdjective.
        /// </summary>
        None,

        /// <see cref="ColourParameters.Lightness"/>
        Dim,
        /// <see cref="ColourParameters.Lightness"/>
        Dark,
        /// <see cref="ColourParameters.Lightness"/>
        Deep,

        /// <see cref="ColourParameters.Saturation"/>
        Dull,

        /// <see cref="ColourParameters.Lightness"/>
        Light,
        /// <see cref="ColourParameters.Lightness"/>
        Faint,

        /// <see cref="ColourParameters.Saturation"/>
        Bright,
        /// <see cref="ColourParameters.Saturation"/>
        Brilliant,
        /// <see cref="ColourParameters.Saturation"/>
        Pale,
        /// <see cref="ColourParameters.Saturation"/>
        Dusty,
        /// <see cref="ColourParameters.Saturation"/>
        Pastel,
        /// <see cref="ColourParameters.Saturation"/>
        Strong,
        /// <see cref="ColourParameters.Saturation"/>
        Intense,
        /// <see cref="ColourParameters.Saturation"/>
        Vivid,
        /// <see cref="ColourParameters.Saturation"/>
        Vibrant,
        /// <see cref="ColourParameters.Saturation"/>
        Loud,

        /// <see cref="ColourParameters.Temperature"/>
        Warm,
        /// <see cref="ColourParameters.Temperature"/>
        Hot,
        /// <see cref="ColourParameters.Temperature"/>
        Cool,
        /// <see cref="ColourParameters.Temperature"/>
        Cold,

        /// <summary>
        /// gray further from hue unity; in 4-color radial space, the opponent hue. Brightness not considered.
        /// </summary>
        Negative,
        /// <summary>
        /// gray further from Hue unity; Opponent color channel for Hue but not Chroma; in 4-color radial space the second adjacent color. Brightness not considered.
        /// </summary>
        Antipodal
    }
}
