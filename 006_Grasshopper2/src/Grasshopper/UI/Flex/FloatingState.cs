/*
 * Six states in pairs: Hiding/Hidden, Showing/Normal, Closing/Closed.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI.Flex
{
  public enum FloatingState
  {
    Hiding,
    Hidden,
    Showing,
    Normal,
    Closing,
    Closed,
  }
}
