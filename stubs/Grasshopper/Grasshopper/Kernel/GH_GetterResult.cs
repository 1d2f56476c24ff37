// Stand-in for the older node editor's SDK: the outcome of prompting the user for a parameter's stored data.
namespace Grasshopper.Kernel
{
  public enum GH_GetterResult
  {
    cancel,
  }
}
