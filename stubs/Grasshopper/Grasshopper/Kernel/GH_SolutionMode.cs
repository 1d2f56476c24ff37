// Stand-in for the older node editor's SDK: how a solution reports itself.
namespace Grasshopper.Kernel
{
  public enum GH_SolutionMode
  {
    Default,
    Silent,
  }
}
