using System;

namespace Grasshopper2.Undo;

///<summary>Effects of undoing or redoing a record.</summary>
[Flags]
public enum Effects {
  /// <summary>
  /// Expire and Invalidate flags for layout, display and solution each have their own bit, so one
  /// undo step can ask for several updates.
  /// </summary>
  None = 0,
  ExpireLayout = 1,
  ExpireSolution = 2,
  ExpireDisplay = 4,
  InvalidateLayout = 8,
  InvalidateDisplay = 16,
  InvalidateSolution = 32,
}

///<summary>Direction of an undo operation.</summary>
public enum State {
  /// <summary>
  /// Which way an undo record is being applied. This is a different enum from the animation State.
  /// </summary>
  Undo,
  Redo,
}
