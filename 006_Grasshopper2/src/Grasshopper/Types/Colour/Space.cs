/*
 * Enumerates colour spaces, numbered with gaps by family: RGB, hue-based, CMY(K), CIE, Icon.
 */
namespace Grasshopper.Types.Colour
{
    public enum Space
    {
        Rgb = 0,
        RgbLinear = 1,

        Hsl = 2,
        Hsv = 3,
        Hsp = 4,

        Cmy = 10,
        Cmyk = 11,

        Lab = 20,
        Xyz = 21,
        Yxy = 22,
        
        Icon = 1000,
    }
}
