// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.Controls.TabPanelDockBarFloatingForm, the floating
// window of a dock bar of tabbed panels.
namespace Rhino.UI.Internal.TabPanels.Controls
{
  public class TabPanelDockBarFloatingForm : Eto.Forms.FloatingForm
  {
  }
}
