/*
 * Paste options as combinable bit flags, where each named member occupies its own single bit.
 */
using System;

namespace Grasshopper2.Doc
{
    [Flags]
    public enum PasteBehaviour
    {
        /// <summary>
        /// Zero, the empty set of options.
        /// </summary>
        None = 0x00000000,
        Offset = 0x00000001,
        Centre = 0x00000002,
        ReinstateInputs = 0x00000400,
        ReinstateOutputs = 0x00000800,
        DeselectOldObjects = 0x00100000,
        DeselectNewObjects  = 0x00200000,
        SelectNewObjects  = 0x00400000
    }
}
