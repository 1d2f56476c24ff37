/*
 * A responsive object with a name, an icon and a HadEffect flag; through IResponsive it also takes
 * every input call.
 */
using Eto.Forms;
using Grasshopper.Graphing.Core;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Flex
{
  public interface IInteraction : IResponsive
  {
    Nomen Nomen { get; }
    Icon.IIcon Icon { get; }
    bool HadEffect { get; }

  }
}
