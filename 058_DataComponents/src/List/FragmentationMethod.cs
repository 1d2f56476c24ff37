/*
 * Lists the four ways a list can be cut at a set of indices. They differ in whether the item at
 * each index opens a fragment, closes one, is dropped, or appears in both neighbouring fragments.
 * Each option carries a label, a description and a tint through UI attributes.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Eto.Drawing;

namespace DataComponents.List;

public enum FragmentationMethod
{
    [UiName("Begin At Index"), UiInfo("Fragments range from the given indices up to, but not including, the next index."), UiTint("Teal 6")]
    BeginAtIndex,

    [UiName("End At Index"), UiInfo("Fragments start after the given indices and range up to the next index."), UiTint("Teal 7")]
    EndAtIndex,

    [UiName("Between Indices"), UiInfo("Fragments only contain the items in between the indices. Items at indices disappear."), UiTint("Yellow 8")]
    BetweenIndices,

    [UiName("Including Indices"), UiInfo("Fragments contain the items in between and at indices. Items at indices are duplicated."), UiTint("Orange 8")]
    IncludingIndices
}
