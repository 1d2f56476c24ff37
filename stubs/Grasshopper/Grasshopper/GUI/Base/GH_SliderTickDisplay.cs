// Stand-in for the older node editor's SDK: how a slider draws its ticks.
namespace Grasshopper.GUI.Base
{
  public enum GH_SliderTickDisplay
  {
    None,
    Simple,
    Labels,
  }
}
