/*
 * Internal trim modes, with None as the zero default.
 */
namespace Grasshopper.Types.Numeric
{
    internal enum R1Trim
    {
        None,
        Total,
        Lower,
        Upper,
        Middle
    }
}
