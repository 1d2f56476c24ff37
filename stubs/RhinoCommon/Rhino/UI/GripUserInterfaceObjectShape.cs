// Stand-in for the host SDK: Rhino.UI.GripUserInterfaceObjectShape, the shape a viewport grip is drawn with.
namespace Rhino.UI
{
  public enum GripUserInterfaceObjectShape
  {
    Circle,
    Diamond,
  }
}
