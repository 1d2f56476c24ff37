namespace Grasshopper2.UI.TabbedPanel;

///<summary>Kinds of tab rules.</summary>
public enum RuleKind {
  /// <summary>
  /// Kinds of rule that a tab panel can apply.
  /// </summary>
  Show,
  Hide,
  Move,
  Slot,
  Rank,
  Sort,
  Tint,
  Cite,
  Note,
}
