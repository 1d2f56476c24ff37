/*
 * Lists the three ways edges can be oriented relative to a vertex, each with UI info text and a
 * tint.
 */
using Grasshopper2.UI;

public enum EdgeDirection
{
    [UiInfo("The edges start at the vertex with the lower index.")]
    [UiTint("Blue7")]
    Natural = 0,

    [UiInfo("The edges start at the specified vertex")]
    [UiTint("Teal7")]
    Expanding = 1,

    [UiInfo("The edges end at the specified vertex.")]
    [UiTint("Cyan7")]
    Converging = 2,
}
