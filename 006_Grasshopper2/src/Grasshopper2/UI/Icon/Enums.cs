using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Icon;

///<summary>References possible containers.</summary>
public enum IconType {
  ///<summary>Null state.</summary>
  Unknown = 0,

  ///<summary>Based on pixel data.</summary>
  Pixel = 1,

  ///<summary>Based on vector data.</summary>
  Vector = 2,

  ///<summary>Based on script data.</summary>
  Code = 3
} // enum IconType

///<summary>Well-known colour sets.</summary>
public enum SpecialColour {
  ///<summary>Null state, no colour.</summary>
  None = 50397700,

  ///<summary>The same as Window.</summary>
  Background,

  ///<summary>Weakest shade of Background.</summary>
  BackgroundWeak,
  /// <summary>
  /// Firm and Stark are stronger shades of Background than Weak.
  /// </summary>
  BackgroundFirm,
  BackgroundStark,

  ///<summary>The same as LabelText.</summary>
  Foreground,

  ///<summary>Weakest shade of Foreground.</summary>
  ForegroundWeak,
  /// <summary>
  /// Firm and Stark are stronger shades of Foreground than Weak.
  /// </summary>
  ForegroundFirm,
  ForegroundStark,

  ///<summary>For error handling.</summary>
  Hint,

  ///<summary>For error handling.</summary>
  Success,

  ///<summary>For error handling.</summary>
  Warning,

  ///<summary>For error handling.</summary>
  Error,

  ///<summary>For active paths only.</summary>
  Selected,
  ///<summary>For passive icons only.</summary>
  Unselected,
  ///<summary>Distal tone to standard icon. Usually should be brighter.</summary>
  Shine,
  ///<summary>Proximal tone to standard icon. Usually should be dimmer.</summary>
  Shade,
  ///<summary>Not distinct in any other way. Usually should be balanced.</summary>
  Bland,

  /// <summary>
  /// Each category has five tones in the same order, from lightest to the edge tone.
  /// </summary>
  AnalysisShine,
  AnalysisLight,
  Analysis,
  AnalysisDark,
  AnalysisEdge,

  /// <summary>
  /// Same five-tone order as the Analysis colours.
  /// </summary>
  InputShine,
  InputLight,
  Input,
  InputDark,
  InputEdge,

  /// <summary>
  /// Same five-tone order as the Analysis colours.
  /// </summary>
  OutputShine,
  OutputLight,
  Output,
  OutputDark,
  OutputEdge,

  /// <summary>
  /// Same five-tone order as the Analysis colours.
  /// </summary>
  SymbolicShine,
  SymbolicLight,
  Symbolic,
  SymbolicDark,
  SymbolicEdge,
}
