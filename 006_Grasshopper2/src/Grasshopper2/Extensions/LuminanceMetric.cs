/*
 * Ways to reduce a colour to a single luminance value, numbered without gaps from 0x64 to 0x6B;
 * UiName attributes supply display names.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Extensions
{
  public enum LuminanceMetric
  {
    /// <summary>
    /// Average and Desaturate carry no UiName, unlike the six values after them.
    /// </summary>
    Average = 0x64,
    Desaturate = 0x65,
    [UiName("YCbCr (Photometric)")]
    YCbCrPhotometric = 0x66,
    [UiName("Hdtv (Photometric)")]
    HdtvPhotometric = 0x67,
    [UiName("YCbCr (Gamma Adjusted)")]
    YCbCrGammaAdjusted = 0x68,
    [UiName("Hdtv (Gamma Adjusted)")]
    HdtvGammaAdjusted = 0x69,
    [UiName("YCbCr (Perceived)")]
    YCbCrPerceived = 0x6A,
    [UiName("Hdtv (Perceived)")]
    HdtvPerceived = 0x6B
  }
}
