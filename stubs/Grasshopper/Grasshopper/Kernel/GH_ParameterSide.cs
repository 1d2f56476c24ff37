// Stand-in for the older node editor's SDK: the input or output side of a component.
namespace Grasshopper.Kernel
{
  public enum GH_ParameterSide
  {
    Input,
    Output,
  }
}
