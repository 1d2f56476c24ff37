// Stand-in for the host SDK: Rhino.UI.ControlVerticalAlignment, where a viewport control sits up and down.
namespace Rhino.UI
{
  public enum ControlVerticalAlignment
  {
    Center = 1,
    Bottom = 2
  }
}
