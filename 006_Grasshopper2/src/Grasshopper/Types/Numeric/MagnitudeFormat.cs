/*
 * Internal choice of naming style for magnitudes, with None as the zero default.
 */
namespace Grasshopper.Types.Numeric
{
    internal enum MagnitudeFormat
    {
        None,
        GreekName,
        GreekSymbol,
        EnglishName
    }
}
