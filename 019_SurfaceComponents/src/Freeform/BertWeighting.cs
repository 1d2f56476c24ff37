/*
 * Two neighbour-weighting modes with explicit values: uniform (0) and angle-based (1), each with
 * UI name, help text and tint.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum BertWeighting
    {
        [UiName("Uniform"), UiInfo("All neighbours contribute equally."),UiTint("Lime5")]
        Uniform = 0,
        [UiName("Angular"), UiInfo("Angle based weighting for better shape approximation."), UiTint("Pink5")]
        Angular = 1
    }
}
