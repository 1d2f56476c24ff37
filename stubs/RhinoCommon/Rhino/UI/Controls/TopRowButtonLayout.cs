// Stand-in for the host SDK: Rhino.UI.Controls.TopRowButtonLayout, a row of tool buttons; here an Eto StackLayout.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class TopRowButtonLayout : StackLayout
  {
    public TopRowButtonLayout()
    {
      Orientation = Orientation.Horizontal;
    }

    public Padding ItemPadding { get; set; }
    public bool CenterAlign { get; set; }
  }
}
