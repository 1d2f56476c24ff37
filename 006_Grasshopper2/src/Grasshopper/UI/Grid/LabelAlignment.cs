/*
 * Three label alignments: Near (the zero default), Centre, Far.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  public enum LabelAlignment
  {
    Near,
    Centre,
    Far
  }
}
