/*
 * Three blur profile shapes: block, triangle and Gaussian.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public enum BlurProfileType
  {
    Block,
    Triangle,
    Gaussian
  }
}
