using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// List of known point symbol shapes.
  /// </summary>
  public enum Symbol
  {
    /// <summary>
    /// Size has not been specified.
    /// </summary>
    Unset = 0,

    /// <summary>
    /// Circular points.
    /// </summary>
    Circle = 1,

    /// <summary>
    /// Square points.
    /// </summary>
    Square = 2,

    /// <summary>
    /// Diamond shapes.
    /// </summary>
    Diamond = 3,

    /// <summary>
    /// Plus shapes.
    /// </summary>
    Plus = 4,

    /// <summary>
    /// Cross shapes.
    /// </summary>
    Cross = 5
  }
}
