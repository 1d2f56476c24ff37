// Stand-in for the host SDK: Rhino.UI.Controls.EtoCollapsibleSection, a section of a collapsible-section
// holder; here an Eto Panel.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class EtoCollapsibleSection : Panel
  {
  }
}
