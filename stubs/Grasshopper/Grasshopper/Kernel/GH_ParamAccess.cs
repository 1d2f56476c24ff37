// Stand-in for the older node editor's SDK: how a parameter hands its data to one solution step: one item, one list (branch) or the whole tree.
namespace Grasshopper.Kernel
{
  public enum GH_ParamAccess
  {
    item,
    list,
    tree,
  }
}
