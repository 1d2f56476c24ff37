/*
 * Function that takes a double and returns its snapped double.
 */
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Snap
{
  public delegate double SnapNumeric(double value);
}
