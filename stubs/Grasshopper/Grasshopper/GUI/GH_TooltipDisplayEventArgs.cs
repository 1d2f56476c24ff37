// Stand-in for the older node editor's SDK: the tooltip an object fills in for the point under the mouse.
using System;

namespace Grasshopper.GUI
{
  public class GH_TooltipDisplayEventArgs : EventArgs
  {
    public string Description { get; set; }
    public System.Drawing.Point Point { get; set; }
    public System.Drawing.Bitmap Icon { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
  }
}
