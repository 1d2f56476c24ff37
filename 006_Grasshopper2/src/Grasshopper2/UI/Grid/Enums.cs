using System;

namespace Grasshopper2.UI.Grid;

///<summary>Grid axis direction.</summary>
internal enum GridDirection : byte {
  /// <summary>
  /// Stored as a byte to keep grid data small.
  /// </summary>
  X,
  Y,
}

///<summary>Parts of a grid to draw.</summary>
[Flags]
public enum GridElements {
  /// <summary>
  /// All is 7, with axes, lines and marks all set.
  /// </summary>
  None = 0,
  Axes = 1,
  Lines = 2,
  Marks = 4,
  All = Axes | Lines | Marks,
}

///<summary>Alignment of grid labels.</summary>
public enum LabelAlignment {
  Near,
  Centre,
  Far,
}

///<summary>Directions in which labels may move.</summary>
[Flags]
public enum LabelFreedom {
  /// <summary>
  /// X and Y can be combined to let a label move freely in the plane.
  /// </summary>
  None = 0,
  X = 1,
  Y = 2,
}

///<summary>Weight of grid lines.</summary>
public enum LineType {
  /// <summary>
  /// Ordered from hidden to solid by weight, so the declaration order matters.
  /// </summary>
  Hide,
  Faint,
  Medium,
  Heavy,
  Solid,
}

///<summary>Position of markers relative to their values.</summary>
public enum MarkerPosition {
  /// <summary>
  /// Coincident puts the marker on its value, and Adjacent puts it beside the value.
  /// </summary>
  Coincident,
  Adjacent,
}
