// Stand-in for the older node editor's SDK: where a parameter's data comes from: nowhere, its own stored data, or wires.
namespace Grasshopper.Kernel
{
  public enum GH_ParamData
  {
    @void,
    local,
    remote,
  }
}
