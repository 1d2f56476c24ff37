using System;
using Eto.Drawing;

namespace Grasshopper.Extensions;

/// <summary>
/// Contains a set of functions to faciliate tonemapping of Eto.Drawing.Color structures using
/// conversion between high dynamic range colours and low dynamic range ones.
/// </summary>
public static class TonemapExtensionMethods
{
  /// <summary>
  /// Value to apply when modifying RGB values on a colour family basis.
  /// </summary>
  private const float Dampen = 1.0f;

  /// <summary>
  /// Red channel multiplier for obtaining luminance.
  /// </summary>
  private const float LumR = 0.299f;

  /// <summary>
  /// Green channel multiplier for obtaining luminance.
  /// </summary>
  private const float LumG = 0.587f;

  /// <summary>
  /// Blue channel multiplier for obtaining luminance.
  /// </summary>
  private const float LumB = 0.114f;

  /// <summary>
  /// Amount of green to cascade per single-colour unit of red overflow.
  /// </summary>
  private const float RedToGreen = 1.9632108f;

  /// <summary>
  /// Amount of blue to cascade per single-colour unit of red overflow.
  /// </summary>
  private const float RedToBlue = 0.38127092f;

  /// <summary>
  /// Amount of red to cascade per single-colour unit of green overflow.
  /// </summary>
  private const float GreenToRed = 0.5093697f;

  /// <summary>
  /// Amount of blue to cascade per single-colour unit of green overflow.
  /// </summary>
  private const float GreenToBlue = 0.19420783f;

  /// <summary>
  /// Amount of red to cascade per single-colour unit of blue overflow.
  /// </summary>
  private const float BlueToRed = 2.622807f;

  /// <summary>
  /// Amount of green to cascade per single-colour unit of blue overflow.
  /// </summary>
  private const float BlueToGreen = 5.1491227f;

  /// <summary>
  /// Converts a colour whose channels may exceed their limits into a
  /// low dynamic range colour, by cascading the overflow of each channel
  /// into the other channels.
  /// </summary>
  /// <param name="colour">Structure to operate on.</param>
  /// <returns>Low dynamic range colour.</returns>
  [CLSCompliant(false)]
  public static Color ToLowDynamicRange(this Color colour)
  {
    // Isolate alpha.
    float alpha = colour.A.Clip(0.0f, 1.0f);

    // Isolate RGB.
    float r = colour.R;
    // Channels are read as floats, which may lie outside [0,1] for high dynamic range input.
    float g = colour.G;
    float b = colour.B;
    // Colours already inside the unit cube are returned unchanged, so low dynamic range input
    // costs no arithmetic and never shifts.
    if (r is >= 0.0f and <= 1.0f && g is >= 0.0f and <= 1.0f && b is >= 0.0f and <= 1.0f)
    {
      // Reconstitute original colour without amendment.
      return new Color(r, g, b, alpha);
    }

    // Determine channel overflow.
    float overR = Excess(ref r);
    // Excess clamps each channel in place, so after these calls r, g and b are all within [0,1]
    // and only the overflow is carried forward.
    float overG = Excess(ref g);
    // Negative channels are set to zero without producing overflow, so darkness below zero is
    // discarded rather than cascaded.
    float overB = Excess(ref b);

    // Cross-cascade overflow to other channels.
    float cascR = (overG * GreenToRed) + (overB * BlueToRed);
    // Each channel receives overflow only from the other two, never from itself. Example: r=1.5
    // gives overR=0.5, adding 0.5*1.9632108 ≈ 0.98 to green and 0.5*0.38127092 ≈ 0.19 to blue.
    float cascG = (overR * RedToGreen) + (overB * BlueToGreen);
    // Blue gets the least spill from red and green, so a bright red or green pushes mostly into
    // the remaining non-blue channel.
    float cascB = (overR * RedToBlue) + (overG * GreenToBlue);
    // The final clip is required because a cascaded channel can itself exceed one again; that
    // second overflow is dropped, not cascaded further.
    r = (r + cascR).Clip(0.0f, 1.0f);
    g = (g + cascG).Clip(0.0f, 1.0f);
    b = (b + cascB).Clip(0.0f, 1.0f);

    // Return the resulting colour.
    return new Color(r, g, b, alpha);
  }

  // Limits a single channel value to the unit range and returns
  // the amount by which it exceeded one. Negative values are set
  // to zero without reporting any overflow.
  private static float Excess(ref float value)
  {
    // <0:
    if (value < 0.0f)
    {
      // Negative input contributes nothing to the other channels.
      value = 0.0f;
      return 0.0f;
    }

    // >1:
    if (value > 1.0f)
    {
      // Example: value 1.25 returns 0.25 and leaves value at 1.
      float overflow = value - 1.0f;
      value = 1.0f;
      return overflow;
    }

    // ==[0, 1]:
    return 0.0f;
  }
}
