namespace Grasshopper2.UI;

///<summary>Importance rank of an item.</summary>
public enum Rank {
  ///<summary>Not shown.</summary>
  Hidden = -1,

  ///<summary>Low importance.</summary>
  Obscure = 10,

  ///<summary>Normal importance.</summary>
  Normal = 21,

  ///<summary>High importance.</summary>
  Important = 43,

  ///<summary>Highest importance.</summary>
  Vital = 173,
}

///<summary>How many items are involved.</summary>
public enum PluralityState {
  ///<summary>(Default.)</summary>
  Empty,

  ///<summary>A single item.</summary>
  Singular,

  ///<summary>Many items.</summary>
  Plural,
}

///<summary>How a value is entered.</summary>
public enum ValueEntryKind {
  ///<summary>Need to type or paste a valid thing.</summary>
  Edit,

  ///<summary>Has a browse button.</summary>
  Path,

  ///<summary>Creates new files.</summary>
  Make,
}

///<summary>Feedback location relative to control.</summary>
public enum FeedbackLocation {
  ///<summary>definitely no zoom feedback</summary>
  Nowhere = 0,

  ///<summary>(Default.) in the centre</summary>
  Centre = 1,

  ///<summary>centred horizontally, near top</summary>
  Top = 2,

  ///<summary>centred horizontally, near bottom</summary>
  Bottom = 3,
}

///<summary>Zoom level thresholds.</summary>
public enum ZoomThreshold {
  /// <summary>
  /// Only two levels are declared, so any code that switches on this enum needs a case for each of
  /// them.
  /// </summary>
  Detailed,
  Standard,
}
