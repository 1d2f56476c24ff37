using System;
using Rhino.Geometry;

namespace Grasshopper.Extensions;

/// <summary>
/// Contains extension methods pertaining to tranforms.
/// </summary>
public static class TransformExtensionMethods
{
  /// <summary>
  /// M33 contains exactly this number if the transform is a Quaternion in disguise.
  /// (Normal transforms have M33 == 1.0)
  /// </summary>
  private const double QCode = 1.0987654321;

  /// <summary>
  /// Check whether transform is a "quaternion in disguise". True quaternions have more precision than regular transforms.
  /// </summary>
  public static bool IsQuaternion(this Transform transform) => transform.M33 == QCode;

  /// <summary>
  /// Convert a "quaternion in disguise" into a true Quaternion structure.
  /// </summary>
  public static Quaternion ToQuaternion(this Transform transform)
  {
    // The marker check comes first so that a disguised quaternion keeps its four raw components
    // instead of being reinterpreted as a matrix.
    if (IsQuaternion(transform))
      return new Quaternion(transform.M00, transform.M01, transform.M02, transform.M03);

    // Ordinary rotation transforms are converted through RhinoCommon; non-rotations fall through
    // to the exception.
    if (transform.GetQuaternion(out var Q))
      return Q;

    // Reached only when the transform is neither disguised nor convertible to a quaternion.
    throw new ArgumentException("Transform is not a quaternion in disguise.");
  }

  /// <summary>
  /// Convert a Quaternion into a disguised form as Transform.
  /// </summary>
  public static Transform ToTransform(this Quaternion quaternion) => new Transform
  {
    M33 = QCode,
    M00 = quaternion.A,
    M01 = quaternion.B,
    M02 = quaternion.C,
    M03 = quaternion.D
  };

  /// <summary>
  /// Convert a "quaternion in disguise" into a true Transform structure.
  /// </summary>
  public static Transform ToTransform(this Transform transform) => 
    IsQuaternion(transform)
      ? transform.ToQuaternion().GetRotation(out Transform plain) ? plain : Transform.Identity
      : transform;

  /// <summary>
  /// Checks if transform returns desired result to a point with a specific tolerance.
  /// </summary>
  public static bool IsCorrect(this Transform transform, Point3d a, Point3d b, double tolerance)
  {
    // Point3d is a struct, so transforming the parameter copy leaves the caller's point untouched.
    a.Transform(transform);
    // The comparison is inclusive, so a distance exactly equal to tolerance counts as correct.
    return a.DistanceTo(b) <= tolerance;
  }
}
