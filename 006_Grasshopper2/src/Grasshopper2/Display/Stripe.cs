using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// List of known stripe lengths for planar faces.
  /// </summary>
  public enum Stripe
  {
    /// <summary>
    /// Size has not been specified.
    /// </summary>
    Unset = 0,

    /// <summary>
    /// Flat.
    /// </summary>
    Flat = 1,

    /// <summary>
    /// Stripes are thin.
    /// </summary>
    Thin = 2,

    /// <summary>
    /// Stripes are wide.
    /// </summary>
    Wide = 4
  }
}
