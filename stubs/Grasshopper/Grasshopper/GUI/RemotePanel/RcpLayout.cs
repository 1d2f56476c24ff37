// Stand-in for the older node editor's SDK: the layout of a document's remote control panel. The
// stand-in shows no panel, so a layout change needs no redraw.
namespace Grasshopper.GUI.RemotePanel
{
  public class RcpLayout
  {
    public void OnLayoutChanged(RcpLayoutKind kind) { }
  }
}
