/*
 * Options for handling the final point of a curve division. Each member carries a display name, a
 * description and a colour tint.
 */
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

public enum DivisionEndOptions
  {
  [UiName("Omit")] [UiInfo("Omit the final point altogether.")] [UiTint("Orange8")]
  Omit,

  [UiName("Normal")] [UiInfo("Place the final point at the curve end.")] [UiTint("Lime8")]
  Normal,


  [UiName("Move Halfway")] [UiInfo("Move only the final point to the middle of the extreme segment.")]  [UiTint("Cyan8")]
  MoveHalf,


  [UiName("Trim Halfway")] [UiInfo("Move all division points so the sequence starts in the middle of the extreme segment.")] [UiTint("Blue8")]
  TrimHalf
  }
