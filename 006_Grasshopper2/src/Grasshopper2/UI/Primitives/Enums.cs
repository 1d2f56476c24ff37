using System;

namespace Grasshopper2.UI.Primitives;

///<summary>Parts of an object to draw.</summary>
[Flags]
public enum Parts {
  /// <summary>
  /// TypicalBackground is 1 + 128 + 256 = 385 and TypicalForeground is 16 + 512 = 528. All is 913,
  /// which leaves out Highlight (32).
  /// </summary>
  Interior = 1,
  Edge = 16,
  [Obsolete("Glinting is being removed from the visual styling.")]
  Highlight = 32,
  Plugs = 128,
  Messaging = 256,
  Overlay = 512,
  TypicalBackground = Interior | Plugs | Messaging,
  TypicalForeground = Edge | Overlay,
  All = 913,
}

///<summary>Side of an object where plugs sit.</summary>
public enum PlugSide {
  /// <summary>
  /// Input and Output name the two sides of an object.
  /// </summary>
  Input,
  Output,
}
