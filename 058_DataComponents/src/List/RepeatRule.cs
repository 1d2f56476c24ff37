/*
 * Ways to stretch a list to a target length by repetition: item by item to the exact count, or in
 * whole copies that stop before or at the target.
 */
using Grasshopper2.UI;
using Grasshopper2.Extensions;

namespace DataComponents.List;

public enum RepeatRule
{
    [UiName("Exact"), UiInfo("Repeat individual items until the exact target length is reached."), UiTint("Gray 9")]
    Exact,

    [UiName("Stop Short"), UiInfo("Repeat the entire list, but stop before the target length is exceeded."), UiTint("Lime 8")]
    StopShort,

    [UiName("Overstep"), UiInfo("Repeat the entire list, and stop when the target length has been reached."), UiTint("Orange 8")]
    OverStep
}
