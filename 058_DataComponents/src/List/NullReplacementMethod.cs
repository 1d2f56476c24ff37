/*
 * Options for filling null items in a list: leave them, use a custom value, or copy a nearby
 * non-null item. The two Closest options differ only in which side wins when both neighbours are
 * equally near. The starred Leading and Trailing options fall back to the other side when their
 * own side has no value.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.List;

public enum NullReplacementMethod
{
    [UiInfo("No replacements will happen."), UiTint("Gray 9")]
    None,

    [UiInfo("Nulls will be replaced by a custom value."), UiTint("Green 9")]
    Value,

    [UiName("Closest (L)"), UiInfo("Replace with closest value, rounding towards leading items."), UiTint("Teal 9")]
    ClosestBiasLeading,

    [UiName("Closest (T)"), UiInfo("Replace with closest value, rounding towards trailing items."), UiTint("Cyan 9")]
    ClosestBiasTrailing,

    [UiName("Leading"), UiInfo("Replace with closest leading value."), UiTint("Teal 8")]
    LeadingStrict,

    [UiName("Leading*"), UiInfo("Replace with closest leading value, or closest trailing value if there is none."), UiTint("Teal 7")]
    LeadingPliable,

    [UiName("Trailing"), UiInfo("Replace with closest trailing value."), UiTint("Cyan 8")]
    TrailingStrict,

    [UiName("Trailing*"), UiInfo("Replace with closest trailing value, or closest leading value if there is none."), UiTint("Cyan 7")]
    TrailingPliable
}
