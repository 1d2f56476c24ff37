/*
 * Picks how quads and triangles are converted into each other, from leaving faces alone, through
 * triangulating, to merging triangles.
 */
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
    public enum RetopologyMethod
    {
        [UiName("None"), UiInfo("Do not modify any facets."), UiTint("Gray3")]
        None,

        /// <summary>
        /// Values 1 and 2 triangulate and 3 and 4 quadrangulate; in each pair the second member
        /// limits the first by planarity.
        /// </summary>
        [UiName("Triangulate"), UiInfo("Triangulate all quads along their shortest diagonal."), UiTint("Lime8")]
        TriangulateAll,

        [UiName("Triangulate Non-Planar"), UiInfo("Triangulate non-planar quads along their shortest diagonal."), UiTint("Lime6")]
        TriangulateNonPlanar,

        [UiName("Quadrangulate"), UiInfo("Merge triangle neighbours into quads based on angular tolerances."), UiTint("Pink8")]
        QuadrangulateAll,

        [UiName("Quadrangulate Planar"), UiInfo("Merge planar triangle neighbours into quads."), UiTint("Pink6")]
        QuadrangulatePlanar,
    }
}
