/*
 * Continuity levels for two curves meeting at a point, from positional G0 up to G4, each level
 * matching one more derivative.
 */
using Grasshopper2.UI;

namespace CurveComponents.Freeform;

public enum CurveContinuity
  {
  /// <summary>
  /// Members are declared in G order, so their default underlying values equal their G level:
  /// Position is 0 and Yank is 4.
  /// </summary>
  [UiInfo("Positional, or G0, continuity only requires two curves have coincident end-points."), UiTint("Blue5")]
  Position,

  [UiInfo("Tangency, or G1, continuity requires curves match location and direction at the point of contact."), UiTint("Lime6")]
  Tangency,

  [UiInfo("Curvature, or G2, continuity requires curves match position, direction and radius-of-curvature at the point of contact."), UiTint("Yellow8")]
  Curvature,

  [UiInfo("Jerk, or G3, continuity requires the primary curve functions and the first three derivatives are all equal at the point of contact."), UiTint("Orange7")]
  Jerk,

  [UiInfo("Yank, or G4, continuity requires the primary curve functions and the first four derivatives are all equal at the point of contact."), UiTint("Pink8")]
  Yank,
  }
