// Stand-in for the host SDK: Rhino.UI.Internal.RuiIo.DockLocation, the side a saved dock bar was docked to.
namespace Rhino.UI.Internal.RuiIo
{
  public enum DockLocation
  {
    Top,
    Left,
    Right,
    Bottom,
  }
}
