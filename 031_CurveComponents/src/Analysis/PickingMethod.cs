/*
 * Ways to pick one curve from several by how close a point is to the curve itself, its start, its
 * end, either end, or its midpoint. Each way carries a name, a description and a tint.
 */
using Grasshopper2.UI;

namespace CurveComponents.Analysis;
public enum PickingMethod
{
  [UiName("Nearest"), UiInfo("The curve nearest to the point is picked."), UiTint("Lime8")]
  Nearest,

  [UiName("Start Point"), UiInfo("The curve with the nearest start point is picked."), UiTint("Teal8")]
  StartPoint,

  [UiName("End Point"), UiInfo("The curve with the nearest end point is picked."), UiTint("Teal7")]
  EndPoint,

  [UiName("Either End"), UiInfo("The curve with the nearest start or end point is picked."), UiTint("Teal6")]
  EitherEnd,

  [UiName("Midpoint"), UiInfo("The curve with the nearest midpoint is picked."), UiTint("Blue7")]
  MidPoint
}
