// Compile-only stand-in for the dock-bar controls (not in the repository): a button on a dock bar's caption.
namespace RhinoWindows.Controls
{
  public enum DockBarCaptionButton
  {
    Close,
  }
}
