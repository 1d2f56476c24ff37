// Stand-in for the host SDK: Rhino.UI.MouseButton, which mouse button is meant.
namespace Rhino.UI
{
  public enum MouseButton
  {
    None = 0,
    Left = 1,
    Right = 2,
    Middle = 4
  }
}
