/*
 * Turns numbers into UnitSystem values through its explicit double cast, widening integers first.
 */
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Conversion;
using UnitSystem = Grasshopper2.Parameters.Standard.UnitSystem;

namespace Grasshopper2.Types.ConversionMethods;

public class UnitSystemConversions : ConversionRepository
{
    [Merit(Merit.Fair), Explanation("Creates a unit system with an integer scaling factor.")]
    public static void Convert(int from, out UnitSystem to)
    {
        Convert((double)from, out to);
    }

    [Merit(Merit.Fair), Explanation("Creates a unit system with a scaling factor.")]
    public static void Convert(double from, out UnitSystem to)
    {
        // UnitSystem's explicit conversion from double alone decides how the factor is read.
        to = (UnitSystem)from;
    }
}
