/*
 * Arch profile shapes, each with a description and a tint. The descriptions state how a shared
 * angle parameter is read for each shape: Flat and Round ignore it, and for several pointed and
 * foiled kinds 180° gives a round top.
 */
using Grasshopper2.UI;

namespace CurveComponents.Arcs;
public enum ArchType
  {
  [UiInfo("An arch with a horizontal and flat top. Arguably not an arch at all. The angle parameter is ignored."),UiTint("Gray 9")]
  Flat,

  [UiInfo("An arch with a triangular top. The angle parameter is the tip angle; 180° gives a flat top, lower values give a sharper point."), UiTint("Blue 9")]
  Triangular,

  [UiInfo("An arch with a semi circular top, which is tangent to both sides. The angle parameter is ignored."), UiTint("Blue 8")]
  Round,

  [UiInfo("An arch with a partial circular top. The angle parameter is the arc sweep; 180° gives a round arch and 0° degenerates to flat."), UiTint("Blue 7")]
  Segmental,

  [UiInfo("An arch with a circular top extending past vertical. 180° gives a round arch, lower values give a more pronounced horseshoe. Limited by the rectangle dimensions."), UiTint("Blue 6")]
  Horseshoe,

  /// <summary>
  /// ThreePointed is the only member with a UiName, which sets its label to "Three pointed". The
  /// other members carry only UiInfo and UiTint.
  /// </summary>
  [UiName("Three pointed"), UiInfo("An arch with two circular arcs meeting at a point. The angle parameter is the tip angle; 180° gives a round arch, lower values give a sharper point."), UiTint("Teal 9")]
  ThreePointed,

  /// <summary>
  /// Tudor and Ogee share the Teal 9 tint with ThreePointed, so colour alone does not tell these
  /// three apart.
  /// </summary>
  [UiInfo("A four-centred arch composed of paired tangent arcs per side. The angle parameter is the apex tip angle; 180° gives a round arch."), UiTint("Teal 9")]
  Tudor,

  [UiInfo("A pointed arch with S-curved sides; each side is a concave arc joined tangentially to a convex arc. The angle parameter is the apex tip angle."), UiTint("Teal 9")]
  Ogee,

  [UiInfo("An arch from three circular arcs. The angle parameter is the angle between adjacent arcs; 180° gives a round arch."), UiTint("Teal 8")]
  Trefoil,

  [UiInfo("An arch from five circular arcs. The angle parameter is the angle between adjacent arcs; 180° gives a round arch."), UiTint("Teal 7")]
  Cinquefoil,
  }
