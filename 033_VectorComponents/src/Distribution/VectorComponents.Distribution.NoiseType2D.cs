/*
 * Enumerates the two-dimensional noise and sequence types a component can choose from, each with a
 * display name, a tooltip and a tint.
 */
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
  public enum NoiseType2D
  {
    [UiName("White Noise")]
    [UiInfo("Fully random white noise.")]
    [UiTint("Gray0")]
    WhiteNoise = 0,
    [UiName("Calamine Blue")]
    [UiInfo("A mixture of mostly white and a little blue noise.")]
    [UiTint("Blue 2")]
    CalamineBlue = 1,
    [UiName("Mazarine Blue")]
    [UiInfo("A mixture of some white and some blue noise.")]
    [UiTint("Blue 3")]
    MazarineBlue = 2,
    /// <summary>
    /// The values are explicit and leave gaps (3–4, 7–9 and 11–19), so they are not indexes.
    /// Casting an integer that falls in a gap yields an enum value with no named member.
    /// </summary>
    [UiName("Blue Threshold")]
    [UiInfo("Blue Noise Ordered Threshold")]
    [UiTint("Blue 6")]
    BlueNoiseOrderedThreshold = 5,
    [UiName("Blue Step")]
    [UiInfo("Blue Noise Step")]
    [UiTint("Blue 7")]
    BlueNoiseStep = 6,
    [UiName("Van der Corput")]
    [UiInfo("Van der Corput sequence")]
    [UiTint("Cyan 6")]
    VanDerCorput = 10,
    [UiName("Fibonacci")]
    [UiInfo("Fibonacci")]
    [UiTint("Lime 6")]
    Fibonacci = 20,
    [UiName("Hexagonal")]
    [UiInfo("Hexagonal")]
    [UiTint("Yellow 6")]
    Hexagonal = 21,
  }
}
