// Stand-in for the older node editor's SDK: how the wires into a parameter are drawn.
namespace Grasshopper.Kernel
{
  public enum GH_ParamWireDisplay
  {
    @default,
    faint,
    hidden,
  }
}
