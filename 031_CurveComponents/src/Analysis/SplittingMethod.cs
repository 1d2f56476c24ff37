/*
 * Choices for splitting a curve near a cue point: split once at the closest point, or split with a
 * sphere centred on either the cue point or the closest point.
 */
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

public enum SplittingMethod
  {
  [UiName("Single Split")]
  [UiInfo("Split curve once at closest point.")]
  [UiTint("Teal 8")]
  Singleton,

  [UiName("Sphere On Cue Point"), UiInfo("Split the curve using a sphere centred on the cue point."), UiTint("Cyan 8")]
  SphereOnCuePoint,

  [UiName("Sphere On Closest Point"), UiInfo("Split the curve using a sphere centred on the closest point."), UiTint("Yellow 9")]
  SphereOnClosestPoint,
  }
