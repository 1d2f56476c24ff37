/*
 * Lists the ways ITwig.Expand can grow a twig to a larger target count. Each member carries a UI
 * name, tooltip and tint. The first five members use the same tints, in the same order, as the
 * five ShrinkMethod members. No values are explicit, so each member's integer value follows its
 * place in the list.
 */
using Grasshopper.UI;

namespace Grasshopper.Data
{
    public enum ExpandMethod
    {
        [UiName("Repeat Leading"), UiInfo("Repeat the first item in a collection."), UiTint("Teal 8")]
        RepeatLeading,
        [UiName("Repeat Trailing"), UiInfo("Repeat the last item in a collection."), UiTint("Teal 7")]
        RepeatTrailing,
        [UiName("Repeat Extreme"), UiInfo("Repeat the first and last items in a collection."), UiTint("Cyan 8")]
        RepeatExtremes,
        [UiName("Repeat Inner"), UiInfo("Repeat the centre-most item in a collection."), UiTint("Cyan 7")]
        RepeatInner,
        [UiName("Interpolate"), UiInfo("Repeat all items as regularly as possible."), UiTint("Pink 8")]
        Interpolate,
        /// <summary>
        /// Wrap, Flip and ZigZag repeat the whole collection rather than chosen items, and have no
        /// ShrinkMethod counterpart.
        /// </summary>
        [UiName("Wrap"), UiInfo("Repeat the collection in its entirety."), UiTint("Yellow 9")]
        Wrap,
        [UiName("Flip"), UiInfo("Repeat the collection in its entirety, with every second repetition being reversed."), UiTint("Yellow 8")]
        Flip,
        [UiName("Zig-Zag"), UiInfo("Repeat and reverse the collection in its entirety, avoiding duplicates along the transitions."), UiTint("Yellow 7")]
        ZigZag,
    }
}
