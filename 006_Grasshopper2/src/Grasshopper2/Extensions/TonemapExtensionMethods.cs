using Eto.Drawing;
using Rhino.Display;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Extension methods for the <see cref="Color" /> and <see cref="Color4f" /> classes.
  /// This would ideally be part of FloatingPointExtensionMethods, but is kept out
  /// of there to avoid adding a dependency on Eto.Forms to those core functions.
  /// </summary>
#pragma warning disable CA1708
  public static class TonemapExtensionMethods
#pragma warning restore CA1708
  {
    /// <summary>
    /// Declared but never read by the methods shown here.
    /// </summary>
    private const float Dampen = 1.0f;

    // See: http://en.wikipedia.org/wiki/Grayscale#Colorimetric_.28luminance-preserving.29_conversion_to_grayscale
    private const float LumR = 0.299f;

    private const float LumG = 0.587f;

    private const float LumB = 0.114f;

    /// <summary>
    /// Converts excess red into the green amount of equal luminance: 0.587 / 0.299 ≈ 1.963.
    /// </summary>
    private const float RedToGreen = +((1f / LumR) * LumG);
    private const float RedToBlue = +((1f / LumR) * LumB);

    private const float GreenToRed = +((1f / LumG) * LumR);
    private const float GreenToBlue = +((1f / LumG) * LumB);

    private const float BlueToRed = +((1f / LumB) * LumR);
    private const float BlueToGreen = +((1f / LumB) * LumG);


    /// <summary>
    /// Converts a standard <see cref="Color" /> by clipping floating point values to [0.0,1.0].
    /// </summary>
    /// <param name="colour">
    /// <see cref="Color" />.
    /// </param>
    public static Color ToLowDynamicRange(this Color colour)
    {
      // Alpha is only clipped and is never redistributed.
      float A = colour.A.Clip(0,1);
      float R = colour.R, G = colour.G, B = colour.B;

      // In-range colours return early, so the spill logic below only runs for out-of-range
      // channels.
      if (R >= 0 && R <= 1 &&
          G >= 0 && G <= 1 &&
          B >= 0 && B <= 1)
        return new Color(R, G, B, A);

      #region Colour Management
      // Excess clamps each channel in place and returns what was cut above 1; negative channels
      // lose their deficit.
      float ER = Excess(ref R);
      float EG = Excess(ref G);
      float EB = Excess(ref B);

      // Each channel receives the other channels' overflow, weighted by luminance ratios, so
      // brightness moves into hue instead of being lost. Example: R = 1.5 gives G +0.5 * 1.963.
      float AddR = EG*GreenToRed + EB*BlueToRed;
      float AddG = ER*RedToGreen + EB*BlueToGreen;
      float AddB = ER*RedToBlue  + EG*GreenToBlue;

      // A second clip is needed because the spilled light can push a channel past 1 again;
      // whatever is left over is discarded.
      R = (R + AddR).Clip(0,1);
      G = (G + AddG).Clip(0,1);
      B = (B + AddB).Clip(0,1);
      #endregion

      return new Color(R,G,B,A);
    }

    /// <summary>
    /// Mutates its argument: after the call the value always lies in [0,1].
    /// </summary>
    private static float Excess(ref float value)
    {
      if (value < 0) { value = 0; return 0; }
      else if (value > 1) { float next = (value - 1); value = 1; return next; }
      else return 0;
    }
  }
}
