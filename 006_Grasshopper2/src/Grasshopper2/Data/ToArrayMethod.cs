using System;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Enumeration of methods used to support the <see cref="ToArray"/> utility.
  /// </summary>
  public enum ToArrayMethod
  {
    /// <summary>
    /// Convert branch to array and assert invalid structure for incompatible types.
    /// </summary>
    IfExists,

    /// <summary>
    /// Discards branch structure in favour of a simple, flat array.
    /// </summary>
    Always
  }
}
