// Stand-in for the older node editor's SDK: the licence a component library declares for itself.
namespace Grasshopper.Kernel
{
  public enum GH_LibraryLicense
  {
    opensource,
    reserved,
  }
}
