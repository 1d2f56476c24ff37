// Stand-in for the host SDK: Rhino.UI.Controls.RhinoDialogTableLayout, an Eto table laid out with the host's dialog spacing.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class RhinoDialogTableLayout : TableLayout
  {
    public RhinoDialogTableLayout()
    {
      Padding = new Padding(8);
      Spacing = new Size(8, 8);
    }
  }
}
