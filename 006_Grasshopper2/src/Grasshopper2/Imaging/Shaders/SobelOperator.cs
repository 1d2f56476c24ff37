/*
 * Enum with two choices of Sobel operator, Standard and Adjusted.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public enum SobelOperator
  {
    Standard, Adjusted,
  }
}
