// Stand-in for the older node editor's SDK: a Windows Forms separator line; it keeps its display mode
// and draws nothing.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_HorizontalSeparator : Control
  {
    public GH_SeparatorDisplay DisplayMode { get; set; }
  }
}
