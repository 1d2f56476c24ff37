/*
 * Five line types, from Hide (zero) through Faint, Medium and Heavy to Solid.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  public enum LineType
  {
    Hide,
    Faint,
    Medium,
    Heavy,
    Solid
  }
}
