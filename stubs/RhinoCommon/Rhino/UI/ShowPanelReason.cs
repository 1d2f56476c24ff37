// Stand-in for the host SDK: Rhino.UI.ShowPanelReason, why a panel is shown or hidden.
namespace Rhino.UI
{
  public enum ShowPanelReason
  {
    Show = 0,
    Hide = 1
  }
}
