namespace Grasshopper2.UI.Snap;

///<summary>Element that values can snap to.</summary>
public interface ISnapElement {
  /// <summary>
  /// Radius limits snapping only when limitToRadius is true.
  /// </summary>
  double Radius { get; }
  SnapProjection Projection { get; }
  /// <summary>
  /// Returns false when nothing snaps. The description says what was snapped to.
  /// </summary>
  bool Project(double x, double y, bool limitToRadius, out double xʹ, out double yʹ, out string description);
}

///<summary>Snap a numeric value.</summary>
public delegate double SnapNumeric(double value);

///<summary>Axes affected by snapping.</summary>
public enum SnapProjection {
  None,
  X,
  Y,
  XY,
}
