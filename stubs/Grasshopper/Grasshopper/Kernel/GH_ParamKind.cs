// Stand-in for the older node editor's SDK: whether a parameter is an input or output of a component, or stands alone.
namespace Grasshopper.Kernel
{
  public enum GH_ParamKind
  {
    unknown,
    floating,
    input,
    output,
  }
}
