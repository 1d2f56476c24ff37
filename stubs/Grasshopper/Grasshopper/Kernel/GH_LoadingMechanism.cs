// Stand-in for the older node editor's SDK: how a plug-in assembly was loaded.
namespace Grasshopper.Kernel
{
  public enum GH_LoadingMechanism
  {
    Unknown,
    CoffLoad,
    Dynamic,
  }
}
