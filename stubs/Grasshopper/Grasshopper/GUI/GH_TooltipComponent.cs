// Stand-in for the older node editor's SDK: the editor's tooltip for a Windows Forms control. The
// target fills it in through PopulateTooltip when the mouse rests; with no mouse here it never does.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_TooltipComponent : Component
  {
    public object Tag { get; set; }
    public Control Target { get; set; }

    public event EventHandler<GH_TooltipDisplayEventArgs> PopulateTooltip;
  }
}
