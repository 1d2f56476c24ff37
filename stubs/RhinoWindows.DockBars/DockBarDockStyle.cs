// Compile-only stand-in for the dock-bar controls (not in the repository): how a dock bar docks; part 041
// casts the host's control-bar style to it.
namespace RhinoWindows.Controls
{
  public enum DockBarDockStyle : uint
  {
  }
}
