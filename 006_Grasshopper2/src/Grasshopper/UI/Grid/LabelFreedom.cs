/*
 * Flags per axis: X is 1, Y is 2, and both together make 3.
 */
using Eto.Drawing;
using System;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  [Flags]
  public enum LabelFreedom
  {
    None = 0,
    X = 1,
    Y = 2
  }
}
