// Compile-only stand-in for the dock-bar controls (not in the repository): how DockBar.Create places a bar.
using System.Drawing;

namespace RhinoWindows.Controls
{
  public class DockBarCreateOptions
  {
    public bool Visible { get; set; }
    public Point FloatPoint { get; set; }
    public DockBarDockLocation DockLocation { get; set; }
    public DockBarDockStyle DockStyle { get; set; }
  }
}
