// Stand-in for the older node editor's SDK: sets the editor's named mouse cursors on a control; the
// stand-in has no cursor images and shows the hand cursor for every name.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_CursorServer
  {
    public void AttachCursor(Control control, string name) => control.Cursor = Cursors.Hand;
    public void ResetCursor(Control control) => control.Cursor = Cursors.Default;
  }
}
