using System;

namespace Grasshopper2.UI.Graphing;

///<summary>Extra decorations drawn around a grip.</summary>
[Flags]
public enum GripFlourish {
  /// <summary>
  /// Bits 4 to 64 are left unused, so the 'from parent' and 'around parent' flourishes start at
  /// 128.
  /// </summary>
  None = 0,
  VerticalAxis = 1,
  HorizontalAxis = 2,
  LineFromParent = 128,
  BoxFromParent = 256,
  BoxAroundParent = 512,
  CircleFromParent = 1024,
  CircleAroundParent = 2048,
}

///<summary>Directions in which a grip may move.</summary>
public enum GripMotion {
  /// <summary>
  /// Free lets the grip move on both axes.
  /// </summary>
  Free,
  Horizontal,
  Vertical,
}

///<summary>Shape of a grip.</summary>
public enum GripShape {
  /// <summary>
  /// There is a GripShape in Canvas.Shapes and in Slider too. This namespace uses its own values.
  /// </summary>
  None,
  Cross,
  SolidDisc,
  OpenDisc,
  SolidDiamond,
  OpenDiamond,
  SolidArrow,
  OpenArrow,
}
