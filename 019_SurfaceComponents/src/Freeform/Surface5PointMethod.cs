/*
 * Two patch construction modes: from a NURBS curve network (0) or from a circular arc network (1).
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum Surface5PointMethod
    {
        [UiInfo("A surface patch is constructed from a NURBS curve network."), UiTint("Gray 9")]
        Natural = 0,
        [UiInfo("A surface patch is constructed from a circular arc network."), UiTint("Cyan 8")]
        Arched = 1
    }
}
