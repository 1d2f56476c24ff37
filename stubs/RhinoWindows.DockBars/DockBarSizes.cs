// Compile-only stand-in for the dock-bar controls (not in the repository): a dock bar's size when floating
// and when docked at the sides or at the top or bottom.
using System.Drawing;

namespace RhinoWindows.Controls
{
  public class DockBarSizes
  {
    public Size Floating { get; set; }
    public Size DockedRightOrLeft { get; set; }
    public Size DockedTopOrButtom { get; set; }
  }
}
