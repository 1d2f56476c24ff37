/*
 * Defines the loft types a user can pick, each with a display tint and a tooltip.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform;

/// <summary>
/// The different types of surface lofting permissable.
/// </summary>
public enum GhLoftType
{
  [UiTint("Gray 9"), UiInfo("A surface whose parameterisation in the loft direction is based on the chord lengths.")]
  Normal = 0,

  /// <summary>
  /// The underlying values are explicit and not in declaration order: Uniform is 5 and no member
  /// uses 4, so stored numbers map by value, not by position.
  /// </summary>
  [UiTint("Lime 8"), UiInfo("A surface whose parameterisation in the loft direction is uniform.")]
  Uniform = 5,

  [UiTint("Yellow 7"), UiInfo("A loosely fit surface whose control-points match those of the input curves.")]
  Loose = 1,

  [UiTint("Yellow 9"), UiInfo("A tightly fit surface whose parameterisation in the loft direction is based on the squaree roots of the chord lengths.")]
  Tight = 2,

  [UiTint("Pink 8"), UiInfo("A surface with straight sections between curves. This yields a sequence of ruled surfaces.")]
  Straight = 3,
}
