/*
 * Lists the two winding orders for sorting edges around a vertex, with UI text and tints.
 */
using Grasshopper2.UI;

public enum EdgeOrder
{
    [UiInfo("Edges are sorted clockwise around the vertex.")]
    [UiTint("Orange7")]
    Clockwise = 0,

    [UiInfo("Edge order sorted anti-clockwise around the vertex.")]
    [UiTint("Yellow7")]
    AntiClockwise = 1,
}
