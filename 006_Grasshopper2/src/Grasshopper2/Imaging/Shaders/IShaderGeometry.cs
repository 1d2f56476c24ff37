/*
 * Reports an elevation z at an x, y point, with a Boolean result alongside it.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public interface IShaderGeometry
  {
    Boolean ElevationAt(Double x, Double y, out Double z);
  }
}
