// Stand-in for the host SDK: Rhino.UI.Controls.IWindow, a window the host's native UI places and shows.
using System;

namespace Rhino.UI.Controls
{
  public interface IWindow
  {
    void Move(System.Drawing.Rectangle pos, bool bRepaint, bool bRepaintBorder);
    IntPtr Parent { get; set; }
    bool Shown { get; set; }
    bool Enabled { get; set; }
    bool Created { get; }
    LocalizeStringPair Caption { get; }
    IntPtr Window { get; }
  }
}
