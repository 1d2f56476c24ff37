/*
 * Eight rectangle lines: four edges, two axes and two diagonals.
 */
namespace Grasshopper2.Eto.Drawing;

public enum RectangleLine
{
  LeftEdge,
  TopEdge,
  RightEdge,
  BottomEdge,
  HorizontalAxis,
  VerticalAxis,
  DownwardDiagonal,
  UpwardDiagonal,
}
