/*
 * Colour channels with explicit codes: raw channels at 0 to 3, hue at 30, saturation at 40, and
 * luminance variants from 100.
 */
namespace Grasshopper2.Extensions
{
    public enum Channel
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        Alpha = 3,
        Hue = 30,
        Saturation = 40,
        AverageLuminance = 100,
        DesaturateLuminance = 101,
        YCbCrPhotometric = 102,
        HdtvPhotometric = 103,
        YCbCrGammaAdjusted = 104,
        HdtvGammaAdjusted = 105,
        YCbCrPerceived = 106,
        HdtvPerceived = 107,
    }
}
