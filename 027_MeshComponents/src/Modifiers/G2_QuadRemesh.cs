/*
 * Defines two option sets, each member tagged with a description and a tint name through
 * Grasshopper2.UI attributes: how surface edges are kept, and how closely edges follow guide
 * curves.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Rhino.Geometry;
using GH = Grasshopper2;

namespace MeshComponents.Modifiers.Options
{
    /// <summary>
    /// An unset value is 0, which is None, so edges are not maintained by default.
    /// </summary>
    public enum QuadRemeshEdgeBehaviour
    {
        [UiInfo("Surface edges are not maintained."), UiTint("Gray 9")]
        None,

        [UiInfo("Surface edges are not maintained for small and insignificant faces."), UiTint("Cyan 8")]
        Smart,

        [UiInfo("Surface edges are maintained."), UiTint("Lime 8")]
        Strict
    }

    public enum QuadRemeshGuideInfluence
    {
        [UiInfo("Edges in the quad mesh only somewhat follow the directions implied by the guide curves."), UiTint("Gray 9")]
        Approximate,

        [UiInfo("Intersecting edges in the quad mesh are oriented perpendicularly to the guide curves."), UiTint("Yellow 9")]
        Perpendicular,

        /// <summary>
        /// This is the only option whose description warns of side effects elsewhere in the mesh.
        /// </summary>
        [UiInfo("Nearby edges in the quad mesh will be projected onto the guide curves. This may cause topological stress elsewhere in the mesh."), UiTint("Red 8")]
        Coincident
    }
}
