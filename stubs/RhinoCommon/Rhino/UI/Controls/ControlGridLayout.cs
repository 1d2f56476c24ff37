// Stand-in for the host SDK: Rhino.UI.Controls.ControlGridLayout, a wrapping grid of equal-sized buttons; here an Eto StackLayout.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class ControlGridLayout : StackLayout
  {
    public ControlGridLayout()
    {
      Orientation = Orientation.Horizontal;
    }

    public Size ItemSize { get; set; }
    public Padding ItemPadding { get; set; }
  }
}
