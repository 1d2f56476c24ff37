/*
 * Enumerates the three kinds of tessellation constraint: an outer boundary, an inner hole and a
 * sequence of enforced edges. Each carries UI info and tint attributes, and the integer values are
 * set explicitly.
 */
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [UiName("Constraint Type")]
    [UiInfo("Type of tesselation constraint.")]
    public enum LimitType
    {
        [UiInfo("An outer boundary constraint.")]
        [UiTint("Gray 9")]
        Outer = 0,

        [UiInfo("An inner hole constraint.")]
        [UiTint("Lime 9")]
        Inner = 1,

        [UiInfo("A sequence of enforced edges.")]
        [UiTint("Yellow 9")]
        Edges = 2,
    }
}
