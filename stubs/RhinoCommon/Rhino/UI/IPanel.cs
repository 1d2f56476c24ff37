// Stand-in for the host SDK: Rhino.UI.IPanel, told when its panel is shown, hidden or closed.
namespace Rhino.UI
{
  public interface IPanel
  {
    void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
    void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
    void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
  }
}
