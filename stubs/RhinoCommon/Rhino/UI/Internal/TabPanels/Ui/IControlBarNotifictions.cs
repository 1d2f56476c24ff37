// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.Ui.IControlBarNotifictions, what a panel's content
// is told about its dock bar (sizes, dragging, docking, location).
using System.Drawing;

namespace Rhino.UI.Internal.TabPanels.Ui
{
  public interface IControlBarNotifictions
  {
    void CalcControlBarMinSizes(out Size floatingMinSize, out Size dockedLeftRightMinSize, out Size dockedTopBottomMinSize, out int minContentHeight);
    void OnDockContextStartDrag(bool starting);
    void OnShowDockBar(uint show);
    void FloatingStateChanged(bool floating);
    void OnToggleDocking(bool visible);
    void LocationChanged(ControlBarDockLocation location);
  }
}
