/*
 * Options for patching a boundary. PatchContinuity sets how the patch meets its boundary and
 * adjacent surfaces, numbered 0 to 2 by rising continuity. PatchMethod chooses how the patch is
 * built.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum PatchContinuity
    {
        [UiInfo("The patch coincides with the boundary."), UiTint("Lime 9")]
        Position = 0,
        [UiInfo("The patch is tangent to the adjacent surfaces."), UiTint("Lime 8")]
        Tangency = 1,
        [UiInfo("The patch matches the curvature of the adjacent surfaces."), UiTint("Lime 7")]
        Curvature = 2
    }

    /// <summary>
    /// Values are explicit and non-consecutive: Projected is 0, Molded 1 and MultiBlend 3, with no
    /// member at 2, and the declaration order differs from the numeric order.
    /// </summary>
    public enum PatchMethod
    {
        [UiInfo("Project the boundary onto its best-fit plane, then mold the patch to the constraints. Works for most boundaries."), UiTint("Blue 5")]
        Molded = 1,
        [UiInfo("Project the boundary onto its best-fit plane. Only reliable for boundaries which are close to planar."), UiTint("Gray 5")]
        Projected = 0,
        [UiInfo("Create a patch consisting of multiple blended fragments. Only works for boundaries with corners."), UiTint("Yellow 6")]
        MultiBlend = 3
    }
}
