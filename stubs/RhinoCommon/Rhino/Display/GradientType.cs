// Stand-in for the host SDK: Rhino.Display.GradientType, how a gradient fill spreads.
namespace Rhino.Display
{
  public enum GradientType
  {
    None = 0,
    Linear = 1,
    Radial = 2
  }
}
