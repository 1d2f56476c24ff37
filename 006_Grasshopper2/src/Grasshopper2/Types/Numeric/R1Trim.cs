/*
 * Five trim options; None is first and equals the default value zero.
 */
namespace Grasshopper2.Types.Numeric;

enum R1Trim
{
    None,
    Total,
    Lower,
    Upper,
    Middle
}
