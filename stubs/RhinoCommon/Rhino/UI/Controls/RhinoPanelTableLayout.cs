// Stand-in for the host SDK: Rhino.UI.Controls.RhinoPanelTableLayout, an Eto table laid out with the host's panel spacing.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class RhinoPanelTableLayout : TableLayout
  {
    public RhinoPanelTableLayout()
    {
      Padding = new Padding(4);
      Spacing = new Size(4, 4);
    }
  }
}
