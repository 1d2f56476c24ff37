/*
 * Chooses how grid results are grouped on output: as one flat list, by column, or by row.
 */
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
  public enum GridStructure
  {
    [UiInfo("Grid elements are outputted as flat lists.")]
    [UiTint("Lime 6")]
    Flat = 0,
    [UiInfo("Grid elements are grouped into columns.")]
    [UiTint("Teal 6")]
    Columns = 1,
    [UiInfo("Grid elements are grouped into rows.")]
    [UiTint("Cyan 6")]
    Rows = 2,
  }
}
