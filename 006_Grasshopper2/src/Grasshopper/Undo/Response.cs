using System;

namespace Grasshopper.Undo {
  /// <summary>
  /// Determines how Grasshopper should proceed after an Undo or Redo action.
  /// </summary>
  [Flags]
  public enum Response {
    /// <summary>No response, Grasshopper should not force a specific action.</summary>
    None = 0x0,
    /// <summary>Expire SolutionLayout, Grasshopper must recompute component positions and bounds.</summary>
    ExpireLayout = 0x1,
    /// <summary>Expire Solution, Grasshopper must recalculate the definition.</summary>
    ExpireSolution = 0x2,
    /// <summary>Expire Preview, Grasshopper must recalculate all geometry that should be drawn in the viewports.</summary>
    ExpirePreview = 0x4,
    /// <summary>Expire Display, Grasshopper must redraw all document objects.</summary>
    InvalidateDisplay = 0x8,
    /// <summary>Invalidates the preview.</summary>
    InvalidatePreview = 0x10,
    /// <summary>Invalidates the solution.</summary>
    InvalidateSolution = 0x20,
  }
}
