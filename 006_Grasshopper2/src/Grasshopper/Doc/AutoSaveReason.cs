/*
 * Flags giving the reasons passed to IDocumentObject.RequestAutoSave. Each reason is a single bit,
 * so several reasons can be combined with bitwise OR. Unspecified is zero and is the default.
 */
using System.Runtime.CompilerServices;
using System;

namespace Grasshopper.Doc
{
    [Flags]
    public enum AutoSaveReason
    {
        Unspecified          = 0x00000000,  // Generic save request, used by API.
        WireAdded            = 0x00000002,
        WireRemoved          = 0x00000004,
        ObjectAdded          = 0x00000008,
        ObjectRemoved        = 0x00000010,
        ObjectChanged        = 0x00000020,
        PinChanged           = 0x00000040,
        ObjectEnabled        = 0x00000080,
        ObjectDisabled       = 0x00000100,
        ModifiersChanged     = 0x00000200,
        ExpressionChanged    = 0x00000800,
        ClusterCreated       = 0x10000000,
        ClusterDestroyed     = 0x20000000,
        ClusterChanged       = 0x40000000,

        /// <summary>
        /// Groups five reasons: wire and object additions, object changes, modifier changes and
        /// expression changes. It leaves out removals, pin changes, enable states and cluster
        /// events.
        /// </summary>
        Common = WireAdded | ObjectAdded | ObjectChanged | ModifiersChanged | ExpressionChanged
    }
}
