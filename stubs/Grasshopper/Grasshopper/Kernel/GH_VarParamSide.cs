// Stand-in for the older node editor's SDK: the side of a variable-parameter component.
namespace Grasshopper.Kernel
{
  public enum GH_VarParamSide
  {
    Input,
    Output,
  }
}
