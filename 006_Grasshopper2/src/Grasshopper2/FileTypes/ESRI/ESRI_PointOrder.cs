/*
 * Per-point coordinate layouts, numbered 0 to 3.
 */
namespace Grasshopper2.FileTypes.ESRI
{
  public enum ESRI_PointOrder
  {
    XY = 0,
    XYM = 1,
    XYZ = 2,
    XYZM = 3
  }
}
