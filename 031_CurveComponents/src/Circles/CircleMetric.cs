/*
 * Measures that can be taken from a circle: its radius, diameter, perimeter and area, and the same
 * kinds of size for the sphere with the circle as its equator and for the box around it.
 */
using Grasshopper2.UI;

namespace CurveComponents.Circles;

public enum CircleMetric
  {
  [UiInfo("The distance from the circle centre to the boundary."), UiTint("Green 9")]
  Radius,

  [UiInfo("The distance between any two antipodal points on the boundary."), UiTint("Green 8")]
  Diameter,

  [UiInfo("The length of the circle boundary, also called the circumference."), UiTint("Green 7")]
  Perimeter,


  /// <summary>
  /// The member is CircleArea but its UiName is "Area". The sphere and box members also set their
  /// own UiName.
  /// </summary>
  [UiName("Area"), UiInfo("The area of the circle interior."), UiTint("Green 6")]
  CircleArea,

  [UiName("Sphere Area"), UiInfo("The area of the sphere with the circle as its equator."), UiTint("Orange 9")]
  SphereArea,

  [UiName("Sphere Volume"), UiInfo("The volume of the sphere with the circle as its equator."), UiTint("Green 8")]
  SphereVolume,

  [UiName("Box Perimeter"), UiInfo("The length of the perimeter of the box containing the circle."), UiTint("Yellow 9")]
    BoxPerimeter,

  [UiName("Box Area"), UiInfo("The area of the box containing the circle."), UiTint("Yellow 8")]
  BoxArea,
  }
