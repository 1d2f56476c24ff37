namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Identifies colour spaces.
    /// </summary>
    public enum ColourSpace
    {
        /// <summary>
        /// RGB.
        /// </summary>
        Rgb = 0,

        /// <summary>
        /// Linear RGB.
        /// </summary>
        RgbLinear,

        /// <summary>
        /// HSL.
        /// </summary>
        Hsl,

        /// <summary>
        /// HSV.
        /// </summary>
        Hsv,

        /// <summary>
        /// HSP.
        /// </summary>
        Hsp,

        /// <summary>
        /// CMY.
        /// </summary>
        Cmy = 10,

        /// <summary>
        /// CMYK.
        /// </summary>
        Cmyk,

        /// <summary>
        /// CIE L*a*b*.
        /// </summary>
        Lab = 20,

        /// <summary>
        /// CIE XYZ.
        /// </summary>
        Xyz,

        /// <summary>
        /// CIE Yxy.
        /// </summary>
        Yxy,

        /// <summary>
        /// Icon.
        /// </summary>
        Icon = 1000,
    }
}
