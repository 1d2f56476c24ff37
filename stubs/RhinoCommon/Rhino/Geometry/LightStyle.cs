// Stand-in for the host SDK: Rhino.Geometry.LightStyle, the kind of a light and the space it lives in.
namespace Rhino.Geometry
{
  public enum LightStyle
  {
    None = 0,
    CameraDirectional = 4,
    CameraPoint = 5,
    CameraSpot = 6,
    WorldDirectional = 7,
    WorldPoint = 8,
    WorldSpot = 9
  }
}
