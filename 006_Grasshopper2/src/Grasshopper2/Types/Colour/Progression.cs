/*
 * Gives the side of a gradient grip and how colour progresses between grips. Both is the default
 * side.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Types.Colour
{
  public enum GradientGripSide
  {
    Both,
    Left,
    Right,
  }

  /// <summary>
  /// The values are grouped by tens. 1 and 2 take the colour from a single grip, 10 and 11
  /// interpolate between neighbouring grips, 20 and 21 use a cubic through all grips, and 30
  /// weights all grips. No member is zero, so default(Progression) has no name. Tints and info text
  /// are attached for display.
  /// </summary>
  public enum Progression
  {
    [UiTint("Gray 9")]
    [UiInfo("Gradient colour is derived from the nearest grip.")]
    Nearest = 1,

    [UiTint("Gray 8")]
    [UiInfo("Gradient colour is derived from the immediate grip to the left.")]
    Immediate = 2,

    [UiTint("Green 9")]
    [UiInfo("Gradient colour is interpolated linearly between adjacent grips.")]
    Linear = 10,

    [UiTint("Green 8")]
    [UiInfo("Gradient colour is interpolated using a smooth in/out polynomial between adjacent grips.")]
    Smooth = 11,

    [UiTint("Yellow 9")]
    [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips.")]
    Cubic = 20,

    [UiTint("Yellow 8")]
    [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips, where the derivatives at the start and at the end of the gradient are kept continuous.")]
    Cyclic = 21,

    [UiTint("Pink 8")]
    [UiInfo("Gradient colour is a weighted average of all grips.")]
    Gaussian = 30,
  }
}
