using Grasshopper2.UI;

namespace Grasshopper2.Types.Colour;

/// <summary>Colour spaces.</summary>
public enum Space
{
    /// <summary>Standard-RGB space.</summary>
    [UiName("Standard RGB"), UiInfo("Standard-RGB space, used in almost all digital contexts where people don't care deeply about colour. The sRGB space is intrinsically gamma-corrected, which makes it unsuitable for colour arithmetic.")]
    Rgb = 0,

    /// <summary>Linear RGB space.</summary>
    [UiName("Linear RGB"), UiInfo("Linear RGB space. The fundamental RGB basis space without intrinsic gamma-correction, which makes it suitable for arithmetic and for representing HDR colours.")]
    RgbLinear = 1,

    /// <summary>Hue-saturation-lightness space.</summary>
    [UiName("HSL"), UiInfo("Commonly used hue-sat-lum space with a naïve luminance metric.")]
    Hsl = 2,

    /// <summary>Hue-saturation-value space.</summary>
    [UiName("HSV"), UiInfo("Commonly used hue-sat-lum space with a naïve luminance metric. The 'V' stands for 'value'.")]
    Hsv = 3,

    /// <summary>Hue-saturation-perceived luminance space.</summary>
    [UiName("H*SP"), UiInfo("Grasshopper specific hue-sat-lum space with an improved hue distribution and an advanced luminance metric. The 'P' stands for 'perceived luminance'.")]
    Hsp = 4,

    /// <summary>Cyan-magenta-yellow space.</summary>
    [UiName("CMY"), UiInfo("Standard cyan-magenta-yellow subtractive space. It is defined as the inverse of the sRGB space.")]
    Cmy = 10,

    /// <summary>Cyan-magenta-yellow-key space.</summary>
    [UiName("CMYK"), UiInfo("Standard cyan-magenta-yellow-key subtractive space.")]
    Cmyk = 11,

    /// <summary>CIE-L*a*b* space.</summary>
    [UiName("CIE-L*a*b*"), UiInfo("A space encoding the luminance and the primary oppositions of red-green and blue-yellow of a colour.")]
    Lab = 20,

    /// <summary>CIE-XYZ space.</summary>
    [UiName("CIE-XYZ"), UiInfo("Generalisation of the linear-RGB space which captures the entire human-visible range in its gamut. The CIE-XYZ model uses imaginary primaries called `xarvine`, `yimber`, and `zorn`.")]
    Xyz = 21,

    /// <summary>CIE-Yxy space.</summary>
    [UiName("CIE-Yxy"), UiInfo("Linear transformation of the XYZ space which encodes the luminance using only the 'Y' channel.")]
    Yxy = 22,

    /// <summary>Oklab perceptual space.</summary>
    [UiName("Oklab"), UiInfo("Perceptual space designed for the sRGB gamut, in which equal steps in lightness, chroma and hue look equally large. Colour arithmetic such as darkening, saturating and mixing behaves predictably here.")]
    Oklab = 23,

    /// <summary>Contextual icon colour space.</summary>
    [UiName("GH Icon"), UiInfo("A non-mathematical space for encoding contextual colours in Grasshopper icons.")]
    Icon = 1000,
}

/// <summary>Colour spaces with three channels.</summary>
public enum Space3
{
    /// <summary>Standard-RGB space.</summary>
    [UiName("Standard RGB"), UiInfo("Standard-RGB space, used in almost all digital contexts where people don't care deeply about colour. The sRGB space is intrinsically gamma-corrected, which makes it unsuitable for colour arithmetic.")]
    Rgb = 0,

    /// <summary>Linear RGB space.</summary>
    [UiName("Linear RGB"), UiInfo("Linear RGB space. The fundamental RGB basis space without intrinsic gamma-correction, which makes it suitable for arithmetic and for representing HDR colours.")]
    RgbLinear = 1,

    /// <summary>Hue-saturation-lightness space.</summary>
    [UiName("HSL"), UiInfo("Commonly used hue-sat-lum space with a naïve luminance metric.")]
    Hsl = 2,

    /// <summary>Hue-saturation-value space.</summary>
    [UiName("HSV"), UiInfo("Commonly used hue-sat-lum space with a naïve luminance metric. The 'V' stands for 'value'.")]
    Hsv = 3,

    /// <summary>Hue-saturation-perceived luminance space.</summary>
    [UiName("H*SP"), UiInfo("Grasshopper specific hue-sat-lum space with an improved hue distribution and an advanced luminance metric. The 'P' stands for 'perceived luminance'.")]
    Hsp = 4,

    /// <summary>Cyan-magenta-yellow space.</summary>
    [UiName("CMY"), UiInfo("Standard cyan-magenta-yellow subtractive space. It is defined as the inverse of the sRGB space.")]
    Cmy = 10,

    /// <summary>CIE-L*a*b* space.</summary>
    [UiName("CIE-L*a*b*"), UiInfo("A space encoding the luminance and the primary oppositions of red-green and blue-yellow of a colour.")]
    Lab = 20,

    /// <summary>Oklab perceptual space.</summary>
    [UiName("Oklab"), UiInfo("Perceptual space designed for the sRGB gamut, in which equal steps in lightness, chroma and hue look equally large.")]
    Oklab = 23,

    /// <summary>CIE-XYZ space.</summary>
    [UiName("CIE-XYZ"), UiInfo("Generalisation of the linear-RGB space which captures the entire human-visible range in its gamut. The Cie-XYZ model uses imaginary primaries called `xarvine`, `yimber`, and `zorn`.")]
    Xyz = 21,

    /// <summary>CIE-Yxy space.</summary>
    [UiName("CIE-Yxy"), UiInfo("Linear transformation of the XYZ space which encodes the luminance using only the 'Y' channel.")]
    Yxy = 22,
}
