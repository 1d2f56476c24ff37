/*
 * Two UI-annotated enums for arraying along curves. ArrayOrientation picks how elements are
 * oriented from the curve's minimum-twisting frames, and ArrayExtent picks how elements fill a
 * sweep. Each member carries its display name, description and tint.
 */
using Grasshopper2.UI;

namespace TransformComponents.Rigid
{
    [UiName("Orientation")]
    [UiInfo("Various orientational rules for objects being arrayed along curves.")]
    public enum ArrayOrientation
    {
        /// <summary>
        /// Explicit values pin each member to a fixed integer, so reordering the members does not
        /// change those numbers.
        /// </summary>
        [UiName("None"), UiInfo("Original orientation is maintained throughout."), UiTint("Yellow 8")]
        None = 0,
        [UiName("Free"), UiInfo("Orientation is derived from the curve minimum-twisting frames."), UiTint("Lime 8")]
        Free = 1,
        [UiName("Road-like"), UiInfo("Orientation derives from curve minimum-twisting frames, minus any roll."), UiTint("Green 8")]
        Road = 2,
        /// <summary>
        /// Unlike Road, which drops roll from the frame, this option drops yaw and pitch.
        /// </summary>
        [UiName("Stair-like"), UiInfo("Orientation derives from curve minimum-twisting frames, minus any yaw or pitch."), UiTint("Cyan 8")]
        Stair = 3
    }

    [UiName("Extent")]
    [UiInfo("Rules for how an arrayed sweep is filled with elements.")]
    public enum ArrayExtent
    {
        [UiName("Full Arc"), UiInfo("Both ends of the sweep arc carry elements. The final element sits exactly on the sweep end."), UiTint("Lime8")]
        FullArc = 0,
        /// <summary>
        /// This option keeps Full Arc's spacing and drops the element at the end. Stop Short
        /// instead keeps N elements and spaces them for N+1.
        /// </summary>
        [UiName("Omit Last"), UiInfo("The same angular spacing as Full Arc, but the element on the sweep end is omitted."), UiTint("Teal8")]
        OmitLast = 1,
        [UiName("Stop Short"), UiInfo("Exactly N elements are placed, but the spacing is computed for N+1, leaving the sweep end empty."), UiTint("Blue8")]
        StopShort = 2
    }
}
