// Stand-in for the older node editor's SDK: which conversions a GH_Convert call may use. Primary
// conversions (the same kind of value, or text spelling it) are always made; secondary ones
// reinterpret a value (booleans as numbers, rounding, a number as a domain) and need Secondary or Both.
namespace Grasshopper.Kernel
{
  public enum GH_Conversion
  {
    Primary = 1,
    Secondary = 2,
    Both = Primary | Secondary,
  }
}
