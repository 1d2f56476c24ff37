/*
 * Comparison operators with fixed values; None is zero, the enum default.
 */
namespace Grasshopper.Data.Meta
{
    public enum Operator
    {
        None = 0,
        Equals = 1,
        NotEquals = 2,
        SmallerThan = 3,
        SmallerThanOrEqual = 4,
        LargerThan = 5,
        LargerThanOrEqual = 6,
    }
}
