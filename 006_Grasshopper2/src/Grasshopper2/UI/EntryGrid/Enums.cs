using System;

namespace Grasshopper2.UI.EntryGrid;

///<summary>Current mouse interaction of the grid.</summary>
internal enum InterfaceMode {
  ///<summary>Ignore frivolous events.</summary>
  None,

  ///<summary>Wait until dragged far enough to count.</summary>
  BeginReorder,

  ///<summary>Dragging a tree or branch to a new location.</summary>
  Reordering,

  ///<summary>Wait until dragged far enough to count.</summary>
  BeginPan,

  ///<summary>Dragging the whole content around, regardless of clicked location.</summary>
  Panning,

  ///<summary>Wait until dragged far enough to count.</summary>
  BeginSelect,

  ///<summary>Selecting a rectangular region starting from clicked location.</summary>
  Selecting,

  ///<summary>Wait until dragged far enough to count.</summary>
  BeginYank,

  ///<summary>Dragging values up or down.</summary>
  Yanking,

  ///<summary>Mouse-up will cause activate event.</summary>
  Button
} //enum InterfaceMode

///<summary>How to 'focus' a field.</summary>
public enum FieldActivation {
  ///<summary>Caret before the text, no selection.</summary>
  CaretAtStart,

  ///<summary>Caret after the text, no selection.</summary>
  CaretAtEnd,

  ///<summary>Select all the text.</summary>
  FullySelected,
} // enum FieldActivation

///<summary>What is being entered.</summary>
public enum EntryMode {
  /// <summary>
  /// Says whether the name or the item part of an entry is being typed into.
  /// </summary>
  None,
  Name,
  Item,
} // enum EntryMode

///<summary>Parts of a grid entry.</summary>
public enum EntryPart {
  /// <summary>
  /// None is -1, so that the default value 0 is Index.
  /// </summary>
  None = -1,
  Index,
  Name,
  Item,
  Icon,
  Pick,
  Meta,
} // enum EntryPart

///<summary>Layout of the grid.</summary>
public enum GridMode {
  /// <summary>
  /// Tree and List are the two layouts the grid can show.
  /// </summary>
  Tree,
  List,
} // enum GridMode
