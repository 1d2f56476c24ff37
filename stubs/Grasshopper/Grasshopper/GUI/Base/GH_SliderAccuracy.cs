// Stand-in for the older node editor's SDK: the values a slider may take: any decimal, integers, odd or even integers.
namespace Grasshopper.GUI.Base
{
  public enum GH_SliderAccuracy
  {
    Float,
    Integer,
    Even,
    Odd,
  }
}
