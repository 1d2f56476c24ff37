// Stand-in for the host SDK: RhinoCommon.ViewportIcons.RhinoButtonRow, a row of image buttons at the top of
// a panel; here an Eto Panel laying its buttons out left to right.
using Eto.Forms;

namespace RhinoCommon.ViewportIcons
{
  public class RhinoButtonRow : Panel
  {
    readonly StackLayout m_row = new StackLayout { Orientation = Orientation.Horizontal };

    public RhinoButtonRow()
    {
      Content = m_row;
    }

    public void AddButton(Button button) => m_row.Items.Add(button);
  }
}
