/*
 * Eleven blend modes, with Normal first and Minimum and Maximum last.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public enum BlendMode
  {
    Normal,
    Addition,
    Subtraction,
    Multiply,
    Screen,
    Dodge,
    Burn,
    Overlay,
    Difference,
    Minimum,
    Maximum,
  }
}
