// Stand-in for the older node editor's SDK: the editor's main window with its canvas. The stand-in
// opens no window (Instances.DocumentEditor is null).
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI
{
  public class GH_DocumentEditor : Form
  {
    public GH_Canvas Canvas { get; } = new GH_Canvas();
  }
}
