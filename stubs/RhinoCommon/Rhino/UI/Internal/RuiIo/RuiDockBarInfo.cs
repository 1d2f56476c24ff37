// Stand-in for the host SDK: Rhino.UI.Internal.RuiIo.RuiDockBarInfo, a dock bar's placement as the host saved it.
using System.Drawing;

namespace Rhino.UI.Internal.RuiIo
{
  public class RuiDockBarInfo
  {
    public int BarId { get; set; }
    public bool DockBar { get; set; }
    public bool Docking { get; set; }
    public int DpiRead { get; set; }
    public bool Floating { get; set; }
    public bool Horz { get; set; }
    public bool Visible { get; set; }
    public DockLocation DockLocation { get; set; }
    public uint MruDockId { get; set; }
    public Rectangle MruDockPos { get; set; }
    public Point MruFloatPos { get; set; }
    public uint MruFloatStyle { get; set; }
    public int MruWidth { get; set; }
    public Point Position { get; set; }
    public Size SizeFloating { get; set; }
  }
}
