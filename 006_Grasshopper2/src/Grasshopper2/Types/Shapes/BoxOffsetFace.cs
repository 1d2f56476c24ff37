/*
 * Names the six faces of a box that can be offset. For each axis, 0 is the negative side and 1 the
 * positive side. Each axis has its own tint family, red for X, green for Y and blue for Z.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Types.Shapes;

public enum BoxOffsetFace
{
  [UiName("X Negative")]
  [UiInfo("Offset the -X, or 'left', side of the box.")]
  [UiTint("Red9")]
  X0,
  [UiName("X Positive")]
  [UiInfo("Offset the +X, or 'right', side of the box.")]
  [UiTint("Red6")]
  X1,
  [UiName("Y Negative")]
  [UiInfo("Offset the -Y, or 'front', side of the box.")]
  [UiTint("Green9")]
  Y0,
  [UiName("Y Positive")]
  [UiInfo("Offset the +Y, or 'back', side of the box.")]
  [UiTint("Green6")]
  Y1,
  [UiName("Z Negative")]
  [UiInfo("Offset the -Z, or 'bottom', side of the box.")]
  [UiTint("Blue9")]
  Z0,
  [UiName("Z Positive")]
  [UiInfo("Offset the +Z, or 'top', side of the box.")]
  [UiTint("Blue6")]
  Z1,
}
