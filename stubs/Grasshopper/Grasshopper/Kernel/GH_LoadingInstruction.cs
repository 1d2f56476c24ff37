// Stand-in for the older node editor's SDK: what a library's start-up hook tells the loader.
namespace Grasshopper.Kernel
{
  public enum GH_LoadingInstruction
  {
    Proceed,
    Abort,
  }
}
