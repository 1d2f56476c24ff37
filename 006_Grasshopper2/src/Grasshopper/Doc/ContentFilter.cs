using System;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Enumerates the content filter options that exist.
    /// </summary>
    [Flags]
    public enum ContentFilter
    {
        /// <summary>
        /// Bit 1 is unused, so Groups is 4 and Wires is 8. All is 13.
        /// </summary>
        None    = 0,
        Objects = 1 << 0,
        Groups  = 1 << 2,
        Wires   = 1 << 3,
        All     = Objects | Groups | Wires
    }
}
