/*
 * Four bound options; Any is first, so an unset value means Any.
 */
namespace Grasshopper2.Types.Random;

enum DistributionBound
{
    Any,
    Positive,
    NonNegative,
    Probability
}
