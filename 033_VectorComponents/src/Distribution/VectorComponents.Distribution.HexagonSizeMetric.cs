/*
 * Names which measure of a hexagonal cell a size value stands for, with tooltip text and a tint
 * for each choice.
 */
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{

  /// <summary>
  /// For a regular hexagon with edge 1, the apothem is about 0.866, the perimeter is 6, the spacing
  /// between adjacent centres is about 1.732 and the area is about 2.598.
  /// </summary>
  public enum HexagonSizeMetric
  {
    [UiInfo("Size refers to the edge length of the hexagonal cells.")]
    [UiTint("Gray 6")]
    Edge = 0,
    [UiInfo("Size refers to the apothem of the hexagonal cells.")]
    [UiTint("Blue 6")]
    Apothem = 1,
    [UiInfo("Size refers to the total length of the hexagonal cells.")]
    [UiTint("Teal 6")]
    Perimeter = 2,
    [UiInfo("Size refers to the spacing between the centres of adjacent hexagonal cells.")]
    [UiTint("Cyan 6")]
    Spacing = 3,
    [UiInfo("Size refers to the area of the hexagonal cells.")]
    [UiTint("Yellow 8")]
    Area = 4
  }
}
