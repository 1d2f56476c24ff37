/*
 * Grades a conversion, declared in order from Direct down to Zilch.
 */
namespace Grasshopper.Types.Conversion
{
    public enum Merit
    {
        Direct,
        Fair,
        Plausible,
        Strange,
        Weird,
        Zilch
    }
}
