// Compile-only stand-in for the dock-bar controls (not in the repository): where a dock bar sits. The values
// are the host's ControlBarDockLocation values, which part 041 casts across directly.
namespace RhinoWindows.Controls
{
  public enum DockBarDockLocation : uint
  {
    Top = 0xE81B,
    Left = 0xE81C,
    Right = 0xE81D,
    Bottom = 0xE81E,
    Floating = 0xE81F,
  }
}
