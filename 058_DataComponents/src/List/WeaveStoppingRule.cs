/*
 * Choices for when weaving several lists together ends: at the first list to run out, at the
 * longest list, or after padding shorter lists with trailing nulls.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace DataComponents.List;

public enum WeaveStoppingRule
{
    [UiName("Shortest List"), UiInfo("The weaving stops as soon as one of the lists runs out of items."), UiTint("Gray 9")]
    ShortestList,

    [UiName("Padded Lists"), UiInfo("Lists are padded with trailing nulls until they are all equally long."), UiTint("Lime 9")]
    PaddedList,

    [UiName("Longest List"), UiInfo("The weaving stops only when the longest list runs out of items."), UiTint("Yellow 9")]
    LongestList
}
