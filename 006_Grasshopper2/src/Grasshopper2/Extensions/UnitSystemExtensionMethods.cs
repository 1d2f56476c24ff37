/*
 * Tells whether a Rhino unit system is imperial, returning true for seven units: inch-, foot- and
 * yard-based ones plus printer points and picas.
 */
using Rhino;

namespace Grasshopper2.Extensions
{
  public static class UnitSystemExtensionMethods
  {
    public static bool IsImperial(this UnitSystem units)
    {
      switch (units)
      {
        case UnitSystem.Microinches:
        case UnitSystem.Mils:
        case UnitSystem.Inches:
        case UnitSystem.Feet:
        case UnitSystem.Yards:
        case UnitSystem.PrinterPoints:
        case UnitSystem.PrinterPicas:
          return true;

        // Any other unit falls through to false.
        default:
          return false;
      }
    }
  }
}
