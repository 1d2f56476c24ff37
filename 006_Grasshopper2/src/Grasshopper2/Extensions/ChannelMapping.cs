/*
 * Five colour channel mappings; Rgb is zero and so the default.
 */
namespace Grasshopper2.Extensions
{
    public enum ChannelMapping
    {
        Rgb,
        RgbGamma24,
        RgbNonLinear,
        HslCylindrical,
        HslSinusoidal,
    }
}
