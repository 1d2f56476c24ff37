/*
 * Six shape kinds numbered 0 to 5 without gaps, unlike the sparse file codes of ESRI_TypeCode.
 */
namespace Grasshopper2.FileTypes.ESRI
{
  public enum ShapeType
  {
    Null = 0,
    Point = 1,
    MultiPoint = 2,
    Polyline = 3,
    Polygon = 4,
    MultiPatch = 5,
  }
}
