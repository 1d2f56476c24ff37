// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.ControlBarDockLocation, where a panel's dock bar sits
// (the native frame's dock-bar ids; 0xE81F is the floating one the macOS platform layer names too).
namespace Rhino.UI.Internal.TabPanels
{
  public enum ControlBarDockLocation : uint
  {
    Top = 0xE81B,
    Left = 0xE81C,
    Right = 0xE81D,
    Bottom = 0xE81E,
    Floating = 0xE81F,
  }
}
