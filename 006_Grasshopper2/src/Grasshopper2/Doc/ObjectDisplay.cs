using System;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Describes whether an object should render or not.
  /// </summary>
  public enum ObjectDisplay
  {
    /// <summary>
    /// Object should not display.
    /// </summary>
    Hidden = 0,

    /// <summary>
    /// Object should display.
    /// </summary>
    Visible = 1
  }
}
