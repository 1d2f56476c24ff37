namespace Grasshopper2.UI.Icon.Vector;

/// <summary>Order operations to put the fill and edges in the correct order.</summary>
public enum FillEdgeOrder {
  ///<summary>Fill first then edge on top.</summary>
  FillFirst,
  ///<summary>Edge first then fill over top.</summary>
  EdgeFirst,
} // FillEdgeOrder
