/*
 * Ways to lengthen a collection to a target count; ITwig.Expand takes one of these. Each member
 * carries a display name, a description and a tint attribute.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Data;

/// <summary>
/// RepeatLeading is 0, so it is the default when no method is set.
/// </summary>
public enum ExpandMethod
{
  [UiName("Repeat Leading")]
  [UiInfo("Repeat the first item of a collection.")]
  [UiTint("Teal 8")]
  RepeatLeading,

  [UiName("Repeat Trailing")]
  [UiInfo("Repeat the last item of a collection.")]
  [UiTint("Teal 7")]
  RepeatTrailing,

  [UiName("Repeat Extreme")]
  [UiInfo("Repeat the first and last items of a collection.")]
  [UiTint("Cyan 8")]
  RepeatExtremes,

  [UiName("Repeat Inner")]
  [UiInfo("Repeat the centre-most item of a collection.")]
  [UiTint("Cyan 7")]
  RepeatInner,

  /// <summary>
  /// Interpolate spreads the repeats over all items, whereas the Repeat members duplicate only the
  /// first, last or centre items.
  /// </summary>
  [UiName("Interpolate")]
  [UiInfo("Repeat all items as regularly as possible.")]
  [UiTint("Pink 8")]
  Interpolate,

  [UiName("Wrap")]
  [UiInfo("Repeat the entire collection.")]
  [UiTint("Yellow 9")]
  Wrap,

  [UiName("Flip")]
  [UiInfo("Repeat the entire collection, with every second repetition being reversed.")]
  [UiTint("Yellow 8")]
  Flip,

  [UiName("Zig-Zag")]
  [UiInfo("Repeat the entire collection, reversing every second repetition, without allowing duplicates where repeats meet.")]
  [UiTint("Yellow 7")]
  ZigZag
}
