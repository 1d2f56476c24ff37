/*
 * Icon kinds; Unknown is zero, then Pixel, Vector, Code.
 */
namespace Grasshopper.UI.Icon
{
  public enum IconType
  {
    Unknown,
    Pixel,
    Vector,
    Code
  }
}
