using System;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Enumeration for a document content filter.
  /// </summary>
  [Flags]
  public enum ContentFilter
  {
    /// <summary>
    /// No content.
    /// </summary>
    None = 0,

    /// <summary>
    /// Bit 1 is unused; Groups and Wires start at bit 2.
    /// </summary>
    Objects = 1 << 0,

    Groups = 1 << 2,

    Wires = 1 << 3,

    All = Objects | Groups | Wires
  }
}
