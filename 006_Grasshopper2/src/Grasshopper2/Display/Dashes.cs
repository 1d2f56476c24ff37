using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// List of known curve dash-spacings.
  /// </summary>
  public enum Dashes
  {
    /// <summary>
    /// Size has not been specified.
    /// </summary>
    Unset = 0,

    /// <summary>
    /// Solid, no dashes, no spaces.
    /// </summary>
    Solid,

    /// <summary>
    /// Short dashes, with short spaces.
    /// </summary>
    Short,

    /// <summary>
    /// Medium dashes with short spaces.
    /// </summary>
    Medium,

    /// <summary>
    /// Long dashes with short spaces.
    /// </summary>
    Long,

    /// <summary>
    /// Dashes and spaces vary alternatingly throughout a line.
    /// </summary>
    Varying
  }
}
