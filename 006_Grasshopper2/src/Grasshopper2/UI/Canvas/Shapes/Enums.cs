using System;

namespace Grasshopper2.UI.Canvas.Shapes;

///<summary>Where arrows are drawn.</summary>
[Flags]
public enum ArrowStyle {
  /// <summary>
  /// Start | End, value 3, draws an arrow at both ends.
  /// </summary>
  None = 0,
  Start = 1,
  End = 2,
}

///<summary>Shape of a grip.</summary>
public enum GripShape {
  Round,
  Square,
  Diamond,
  Arrow,
}
