// Stand-in for the older node editor's SDK: how a slider draws its rail.
namespace Grasshopper.GUI.Base
{
  public enum GH_SliderRailDisplay
  {
    None,
    Simple,
    Underlined,
  }
}
