// Stand-in for the older node editor's SDK: a contextual parameter that keeps the data it was given.
namespace Grasshopper.Kernel
{
  public interface IGH_ContextualParameter2 : IGH_ContextualParameter
  {
    void ClearContextualData();
  }
}
