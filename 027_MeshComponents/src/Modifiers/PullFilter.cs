using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
    /// <summary>
    /// Different modes of pulling vertices into a new position.
    /// </summary>
    public enum PullFilter
    {
        /// <summary>
        /// The filters narrow in order. All takes every vertex in range, Creases takes naked plus
        /// unwelded vertices, and Naked takes naked vertices alone.
        /// </summary>
        [UiName("All"), UiInfo("All vertices will be pulled when in range."), UiTint("Gray 9")]
        All,

        [UiName("Creases"), UiInfo("Naked and unwelded vertices will be pulled."), UiTint("Lime 9")]
        Creases,

        [UiName("Naked"), UiInfo("Only naked vertices will be pulled."), UiTint("Yellow 9")]
        Naked
    }
}
