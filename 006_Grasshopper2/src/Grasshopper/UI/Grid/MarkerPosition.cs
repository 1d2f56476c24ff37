/*
 * Two marker placements; Coincident is the zero default.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  public enum MarkerPosition
  {
    Coincident,
    Adjacent
  }
}
