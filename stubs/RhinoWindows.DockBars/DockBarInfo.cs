// Compile-only stand-in for the dock-bar controls (not in the repository): a dock bar's saved placement,
// applied with DockBar.SetBarInfo.
using System.Drawing;

namespace RhinoWindows.Controls
{
  public class DockBarInfo
  {
    public int BarId { get; set; }
    public bool DockBar { get; set; }
    public bool Docking { get; set; }
    public int DpiRead { get; set; }
    public bool Floating { get; set; }
    public bool Horz { get; set; }
    public bool Visible { get; set; }
    public uint MruDockId { get; set; }
    public Rectangle MruDockPos { get; set; }
    public Point MruFloatPos { get; set; }
    public uint MruFloatStyle { get; set; }
    public int MruWidth { get; set; }
    public Point Position { get; set; }
  }
}
