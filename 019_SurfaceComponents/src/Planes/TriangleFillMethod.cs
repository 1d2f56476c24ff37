/*
 * Two triangle fill shapes: a parallelogram trimmed across its diagonal (0), or a quadrilateral
 * with one singular edge (1).
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Planes
{
    public enum TriangleFillMethod
    {
        [UiInfo("Create a parallelogram with a trim across the diagonal."), UiTint("Gray 9")]
        Trimmed = 0,
        [UiInfo("Create a non-symmetric quadrilateral with one singular edge."), UiTint("Cyan 8")]
        Singular = 1
    }
}
