// Stand-in for the older node editor's SDK: a component library's start-up hook. The editor's loader creates one of
// each such class of a library it loads and calls PriorityLoad before it takes the library's components.
namespace Grasshopper.Kernel
{
  public abstract class GH_AssemblyPriority
  {
    public abstract GH_LoadingInstruction PriorityLoad();
  }
}
