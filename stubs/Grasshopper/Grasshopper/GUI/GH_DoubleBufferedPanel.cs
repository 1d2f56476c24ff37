// Stand-in for the older node editor's SDK: a Windows Forms panel that paints double buffered.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_DoubleBufferedPanel : Panel
  {
    public GH_DoubleBufferedPanel()
    {
      DoubleBuffered = true;
    }
  }
}
