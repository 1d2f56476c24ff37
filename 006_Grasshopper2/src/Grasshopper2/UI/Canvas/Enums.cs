using System;

namespace Grasshopper2.UI.Canvas;

///<summary>Cursor modes of the canvas.</summary>
public enum CursorMode {
  /// <summary>
  /// EditArmed comes before EditActive: editing is armed first and only becomes active afterwards.
  /// </summary>
  Normal,
  Question,
  EditArmed,
  EditActive,
}

///<summary>Kinds of document bag events.</summary>
public enum DocumentBagEventType {
  /// <summary>
  /// Pushed, Popped, Floated and Sunk reorder existing entries, while Added and Removed change how
  /// many there are.
  /// </summary>
  Added,
  Removed,
  Pushed,
  Popped,
  Floated,
  Sunk,
  Restored,
}

///<summary>How objects are picked when dragging.</summary>
public enum DragPickingMode {
  Default,
  SubObject,
  OneObject,
  AllObjects,
}

///<summary>How objects move when dragging.</summary>
public enum DraggingMode {
  Default,
  Planar,
  Ortho,
  Normal,
}

///<summary>Kinds of navigation motion.</summary>
[Flags]
public enum MotionType {
  /// <summary>
  /// Pan is the combination of both pan bits. Zoom is kept apart at 32 so that bits 4, 8 and 16 are
  /// left free.
  /// </summary>
  None = 0,
  PanHorizontal = 1,
  PanVertical = 2,
  Pan = PanHorizontal | PanVertical,
  Zoom = 32,
}

///<summary>Options for opening documents.</summary>
[Flags]
public enum OpenDocumentOptions {
  /// <summary>
  /// Default turns on everything except Detach, so a detached open has to ask for it explicitly.
  /// </summary>
  None = 0,
  Activate = 1,
  Report = 2,
  Track = 4,
  Detach = 8,
  Default = Activate | Report | Track,
}

///<summary>Rules used when snapping objects.</summary>
[Flags]
public enum SnappingRule {
  /// <summary>
  /// Default contains every rule except AlignMiddles (2), which gives 253. All is 255, with all
  /// eight bits set.
  /// </summary>
  None = 0,
  AlignLeftEdges = 1,
  AlignMiddles = 2,
  AlignRightEdges = 4,
  AlignTopEdges = 8,
  AlignBottomEdges = 16,
  SpaceVerticalGaps = 32,
  SpaceHorizontalGaps = 64,
  AlignWires = 128,
  Default = AlignLeftEdges | AlignRightEdges | AlignTopEdges | AlignBottomEdges | SpaceVerticalGaps | SpaceHorizontalGaps | AlignWires,
  All = 255,
}

///<summary>Kinds of start page tiles.</summary>
public enum TileKind {
  FileRecent,
  FileTutorial,
  CommandRestore,
  CommandOpen,
  CommandSandbox,
}
