/*
 * Pairs an instance's original id with the id it is remapped to.
 */
using System;

namespace BlockEdit
{
    class RemapInstanceRef
    {
        public Guid Original { get; set; }
        public Guid Remap { get; set; }
    }
}
