/*
 * Lists the continuity options for turning a subdivision surface's extraordinary vertices into
 * NURBS patches, each given a short name and a description of its trade-off through Grasshopper2
 * UI attributes.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.SubDs;


public enum SubDVertexMethod
{
    [UiName("G0"), UiInfo("Extraordinary vertices may not have tangency continuity. However the deviation between the subdivision surface and the resulting NURBS patches is minimal.")]
    G0 = 0,
    [UiName("G1"), UiInfo("Extraordinary vertices have guaranteed tangency continuity. However the deviation between the subdivision surface and the resulting NURBS patches will be larger than with G0.")]
    G1 = 1,
    [UiName("G1x"), UiInfo("Extraordinary vertices have guaranteed tangency continuity, and the edges near extraordinary vertices are more continuous than G1.")]
    G1x = 3,
    [UiName("G1xx"), UiInfo("Extraordinary vertices have guaranteed tangency continuity, and the edges near extraordinary vertices are more continuous than G1x.")]
    G1xx = 4,
    /// <summary>
    /// Values are set explicitly, so G2 keeps 2 though it comes last, and moving members does not
    /// change their numbers.
    /// </summary>
    [UiName("G2"), UiInfo("Extraordinary vertces have guaranteed curvature continuity, at the expense of a larger deviation between the subdivision surface and the resulting NURBS patches.")]
    G2 = 2,
}
