// Stand-in for the older node editor's SDK: how a slider draws its grip.
namespace Grasshopper.GUI.Base
{
  public enum GH_SliderGripDisplay
  {
    None,
    End,
    Numeric,
    Triangle,
    ShapeAndText,
  }
}
