/*
 * Ways to cull runs of identical neighbouring values: drop whole runs, repeat until no new runs
 * form, drop only the last value of a run, or keep only its first.
 */
using Grasshopper2.UI;
using Grasshopper2.Extensions;

namespace DataComponents.Sets;

public enum CullConsecutiveMethod
{
    [UiName("Cull All"), UiInfo("Cull all consecutive identical values."), UiTint("Red6")]
    CullAll,

    [UiName("Cull All Recursive"), UiInfo("Cull all consecutive identical values, and then cull newly consecutive identical values."), UiTint("Orange6")]
    CullAllRecursive,

    [UiName("Cull Last"), UiInfo("Cull only the last in a sequence of identical values."), UiTint("Yellow8")]
    CullLast,

    [UiName("Retain First"), UiInfo("Cull all except the fist in a sequence of identical values."), UiTint("Lime6")]
    RetainFirst
}
