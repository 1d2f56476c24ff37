// Stand-in for the older node editor's SDK: where an object shows in the toolbar: a panel section, hidden, and the obscure flag that keeps it to search.
namespace Grasshopper.Kernel
{
  [System.Flags]
  public enum GH_Exposure
  {
    hidden = 0,
    primary = 2,
    secondary = 4,
    tertiary = 8,
    quarternary = 16,
    quinary = 32,
    senary = 64,
    septenary = 128,
    octonary = 256,
    obscure = 65536,
  }
}
