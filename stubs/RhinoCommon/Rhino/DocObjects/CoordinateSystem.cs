// Stand-in for the host SDK: Rhino.DocObjects.CoordinateSystem, the space a size or point is given in.
namespace Rhino.DocObjects
{
  public enum CoordinateSystem
  {
    World = 0,
    Camera = 1,
    Clip = 2,
    Screen = 4
  }
}
