using Grasshopper2.UI;
using Rhino.Geometry;
using GH = Grasshopper2;

namespace MeshComponents.Topology
{
    /// <summary>
    /// The strategy for placing points into cells.
    /// </summary>
    public enum EdgeMethod
    {
        /// <summary>
        /// Middle is declared first, so it is 0 and the default placement.
        /// </summary>
        [UiInfo("Points occur in the middle of edges."), UiTint("Cyan 8")]
        Middle,

        [UiInfo("Points occur nearest to the face centroids."), UiTint("Yellow 8")]
        Centroid
    }

    /// <summary>
    /// The strategy for extending cell boundaries past the edges of the mesh.
    /// </summary>
    public enum BoundaryMethod
    {
        /// <summary>
        /// Track keeps neighbourhood boundaries on the mesh boundary, while Offset lets them reach
        /// past it. Track is 0 and the default.
        /// </summary>
        [UiInfo("Neighbourhood boundary tracks the mesh boundary."), UiTint("Gray 9")]
        Track,

        [UiInfo("Neighbourhoods extend beyond the mesh boundary."), UiTint("Pink 8")]
        Offset
    }
}
