/*
 * Boundary conditions for a network surface, numbered 0 to 3 from loosest to strictest: free to
 * drift, coincident, tangent, then curvature matched.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum NetworkContinuity
    {
        [UiInfo("Surface is allowed to drift away from the boundary conditions."), UiTint("Gray 9")]
        Loose = 0,
        [UiInfo("Surface is coincident with the boundary conditions."), UiTint("Lime 9")]
        Position = 1,
        [UiInfo("Surface tangency to boundary conditions is enforced."), UiTint("Lime 8")]
        Tangency = 2,
        [UiInfo("Surface curvature is matched to boundary conditions."), UiTint("Lime 7")]
        Curvature = 3
    }
}
