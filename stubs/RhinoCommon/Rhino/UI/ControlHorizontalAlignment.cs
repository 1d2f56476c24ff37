// Stand-in for the host SDK: Rhino.UI.ControlHorizontalAlignment, where a viewport control sits across.
namespace Rhino.UI
{
  public enum ControlHorizontalAlignment
  {
    Left = 0,
    Right = 2
  }
}
