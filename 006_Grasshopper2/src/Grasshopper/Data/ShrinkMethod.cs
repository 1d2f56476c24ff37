/*
 * Lists the ways ITwig.Shrink cuts a twig down to a target count. Each member carries a UI name,
 * tooltip and tint. The five members use the same tints, in the same order, as the first five
 * ExpandMethod members, so each retention rule has a matching repetition rule. Values follow
 * declaration order.
 */
using Grasshopper.UI;

namespace Grasshopper.Data
{
    public enum ShrinkMethod
    {
        [UiName("Retain Leading"), UiInfo("Items are removed from the end of the collection."), UiTint("Teal 8")]
        RetainLeading,
        [UiName("Retain Trailing"), UiInfo("Items are removed from the start of the collection."), UiTint("Teal 7")]
        RetainTrailing,
        [UiName("Retain Extreme"), UiInfo("Items are removed from the middle of the collection."), UiTint("Cyan 8")]
        RetainExtreme,
        [UiName("Retain Inner"), UiInfo("Items are removed from the extremes of the collection."), UiTint("Cyan 7")]
        RetainInner,
        [UiName("Interpolate"), UiInfo("Items are removed at regular, but discretised intervals from the collection."), UiTint("Pink 8")]
        Interpolate,
    }
}
