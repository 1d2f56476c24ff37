/*
 * Lists the colour spaces a user can pick from. Each member carries a display name, a description
 * and a tint through Grasshopper2.UI attributes.
 */
using Grasshopper2.UI;

namespace DisplayComponents.Colours;

enum Space
{
    [UiName("sRGB")]
    [UiInfo("Standard Red-Green-Blue space with gamma correction.")]
    [UiTint("Gray 9")]
    sRgb = 0,

    /// <summary>
    /// Members without explicit values continue from sRgb = 0, so lRgb is 1, Hsl 2, Hsv 3 and Hsp
    /// 4.
    /// </summary>
    [UiName("Linear RGB")]
    [UiInfo("Linear Red-Green-Blue space without gamma correction.")]
    [UiTint("Gray 8")]
    lRgb,

    [UiName("HSL")]
    [UiInfo("Hue-Saturation-Lightness space.")]
    [UiTint("Pink 9")]
    Hsl,

    [UiName("HSV")]
    [UiInfo("Hue-Saturation-Value space.")]
    [UiTint("Pink 8")]
    Hsv,

    [UiName("H*SP")]
    [UiInfo("Hue*-Saturation-Luminance space with a human centric perceived luminance metric.")]
    [UiTint("Pink 7")]
    Hsp,

    /// <summary>
    /// From here the values are explicit, so numbers do not follow declaration order: Xyz is 21 but
    /// comes before Lab at 20, and Cmy at 10 is declared last.
    /// </summary>
    [UiName("XYZ")]
    [UiInfo("Cie-XYZ space with imaginary primaries.")]
    [UiTint("Red 9")]
    Xyz = 21,

    [UiName("L*A*B*")]
    [UiInfo("Cie-L*A*B* space with chroma-luma separation.")]
    [UiTint("Red 8")]
    Lab = 20,

    [UiName("Yxy")]
    [UiInfo("Cie-Chromaticity space with chroma-luma separation.")]
    [UiTint("Red 7")]
    Yxy = 22,

    [UiName("CMY")]
    [UiInfo("Cyan-Magenta-Yellow space with gamma correction.")]
    [UiTint("Cyan 8")]
    Cmy = 10,
}
