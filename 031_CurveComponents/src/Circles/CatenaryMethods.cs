using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Internal helper methods for the catenary Grasshopper components.
/// </summary>
/// <remarks>
/// The catenary solver can struggle with badly scaled point configurations. Scaling the
/// point configuration so that the span perpendicular to gravity has a fixed size, anchored
/// at the start point, avoids this: the ratio of arc length to horizontal span is invariant
/// under the scaling.
/// </remarks>
internal static class CatenaryMethods
{
  /// <summary>
  /// Target span across gravity used by the solver, in model units.
  /// </summary>
  private const double SolverSpan = 10.0;

  /// <summary>
  /// Returns the scaling factor and the affine transform restoring the original scale.
  /// </summary>
  /// <returns>
  /// True when the configuration is solvable; false when the end points are aligned with
  /// gravity, in which case the catenary degenerates to a straight line and callers should
  /// bail out.
  /// </returns>
  internal static bool TryGetSolverScale(Point3d start, Point3d end, Vector3d gravity, out double factor, out Transform restore)
  {
    var delta = end - start;
    var jerpendicular = gravity;
    jerpendicular.Unitize();
    // Removes the part of the span that lies along gravity, leaving the span across it.
    var perpendicular = delta - (delta * jerpendicular) * jerpendicular;
    // The tolerance is relative to the span length, so the test behaves the same at any model
    // scale.
    if ((perpendicular.Length <= 1e-9 * delta.Length))
    {
      factor = 1.0;
      restore = Transform.Identity;
      return false;
    }
    // For example, a span of 2 across gravity gives a factor of 5, so the solver sees a span of
    // 10.
    factor = SolverSpan / perpendicular.Length;
    // Scaling by the inverse factor about the start point maps solver results back to the input
    // scale.
    restore = Transform.Scale(start, 1.0 / factor);
    return true;
  }

  /// <summary>
  /// Scales a point up about an anchor by the given factor.
  /// </summary>
  internal static Point3d Enlarge(Point3d point, Point3d anchor, double factor)
  {
    // The anchor maps to itself; for example, anchor 0, point 2 and factor 5 give 10.
    return anchor + factor * (point - anchor);
  }
}
