/*
 * Chooses what happens to a group of coincident points: keep one, drop them all, or replace them
 * with their mean.
 */
using Grasshopper2.UI;

namespace VectorComponents.Points
{
    public enum CullingMethod
    {
        [UiName("Leave One"), UiInfo("Cull all coincident points except one."), UiTint("Red 6")]
        LeaveOne,

        [UiName("Cull All"), UiInfo("Cull all coincident points."), UiTint("Orange 6")]
        CullAll,

        [UiInfo("Merge all coincident points into one average point."), UiTint("Yellow 6")]
        Average,
    }
}
