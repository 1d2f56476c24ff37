/*
 * Selects the continuity applied at extraordinary vertices. The values don't follow declaration
 * order: the G1 levels are 1, 3 and 4, and G2 is 2. Comparing values therefore doesn't rank these
 * options by strength.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.SubDs
{
    public enum VertexProcess
    {
        [UiName("None"), UiInfo("No continuity at extraordinary vertices, resulting surface is positionally closest to the underlying SubD."), UiTint("Red5")]
        None = 0,
        [UiName("G1 Worst"), UiInfo("Tangent continuity is enforced, but only at the vertex, this comes at a cost of a worse positional deviation."), UiTint("Orange5")]
        G1 = 1,
        [UiName("G1 Middle"), UiInfo("Tangent continuity is enforced at the vertex and some way along the edges, this comes at a cost of a worse positional deviation."), UiTint("Yellow5")]
        G1x = 3,
        [UiName("G1 Best"), UiInfo("Tangent continuity is enforced at the vertex and along the edges, this comes at a cost of a worse positional deviation."), UiTint("Lime5")]
        G1xx = 4,
        /// <summary>
        /// G2 keeps the value 2 although it is declared last, and its info text ranks it lowest in
        /// positional accuracy.
        /// </summary>
        [UiName("G2"), UiInfo("Curvature continuity is enforced at the vertex and along the edges, this results in the worst positional accuracy of all options."), UiTint("Blue5")]
        G2 = 2
    }
}
