/*
 * Four magnitude formats; None comes first, so it holds the default zero.
 */
namespace Grasshopper2.Types.Numeric;

enum MagnitudeFormat
{
    None,
    GreekName,
    GreekSymbol,
    EnglishName,
}
