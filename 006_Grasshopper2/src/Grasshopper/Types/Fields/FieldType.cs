/*
 * Flags for field kinds, where Both equals Scalar | Vector, value 3.
 */
using System;

namespace Grasshopper.Types.Fields
{
    [Flags]
    public enum FieldType
    {
        None = 0,
        Scalar = 1,
        Vector = 2,
        Both = 3
    }
}
