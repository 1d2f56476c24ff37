using System;
using Grasshopper2.Display;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// Byte-sized to pair compactly with GuiseProp as a lookup key.
  /// </summary>
  internal enum GuiseState : byte
  {
    /// <summary>
    /// Object is not selected and state is undefined.
    /// </summary>
    Standard,

    /// <summary>
    /// Object is selected.
    /// </summary>
    Selected
  }
}
