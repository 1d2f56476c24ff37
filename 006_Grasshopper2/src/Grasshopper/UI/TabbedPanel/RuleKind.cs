/*
 * Nine tabbed-panel rule kinds; Show is zero, the default.
 */
namespace Grasshopper.UI.TabbedPanel
{
  public enum RuleKind
  {
    Show,
    Hide,
    Move,
    Slot,
    Rank,
    Sort,
    Tint,
    Cite,
    Note
  }
}
