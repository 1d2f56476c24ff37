// Compile-only stand-in for the dock-bar controls (not in the repository): the new location of a dock bar.
using System;

namespace RhinoWindows.Controls
{
  public class DockBarDockLocationEventArgs : EventArgs
  {
    public DockBarDockLocation DockLocation { get; set; }
  }
}
