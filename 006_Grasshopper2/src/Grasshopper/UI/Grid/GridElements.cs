/*
 * Flags for grid parts; All (7) combines Axes, Lines and Marks.
 */
using Eto.Drawing;
using System;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  [Flags]
  public enum GridElements
  {
    None = 0,
    Axes = 1,
    Lines = 2,
    Marks = 4,
    All = Axes | Lines | Marks
  }
}
