using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Diagnostics
{
  /// <summary>
  /// List of known diagnostic density levels.
  /// </summary>
  public enum Density
  {
    /// <summary>
    /// No diagnostics.
    /// </summary>
    None = 0,

    /// <summary>
    /// Minimal. Only high-level diagnostic information.
    /// </summary>
    Concise = 248,

    /// <summary>
    /// Medium load. High-level diagnostic, runtime warnings and exceptions.
    /// </summary>
    Middling = 254,

    /// <summary>
    /// Full. High-level diagnostics, all runtime messages, and also in-depth information about internal workings of GH2.
    /// </summary>
    Verbose = 255
  }
}
