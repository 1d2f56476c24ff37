/*
 * Delegate that returns a number for integer x, y and real u, v.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public delegate Double NumberMapShader(Int32 x, Int32 y, Double u, Double v);
}
