using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using static Grasshopper2.Maths;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Easy access to <see cref="Rhino.Geometry.Transform" /> class.
  /// </summary>
#pragma warning disable CA1708
  public static class TransformExtensionMethods
#pragma warning restore CA1708
  {
    // Marker value stored in M33 of a transform that is really a quaternion.
    private const double QCode = 1.0987654321;

    /// <summary>
    /// Determines if the transform is really a quaternion in disguise.
    /// This is a power-user level extension method and it's unlikely that you'll need this,
    /// unless you're writing low level code. <see cref="Grasshopper2.Types.Geo.CQuaternion"/>
    /// </summary>
    public static bool IsQuaternion(this Transform transform)
    {
      // Exact equality is intentional: the marker is written verbatim by ToTransform and is not
      // the result of arithmetic.
      return (transform.M33 == QCode);
    }

    /// <summary>
    /// Converts a transform that is really a quaternion in disguise into a real quaternion.
    /// If still in doubt, then use <see cref="ToTransform( Quaternion )"/>.
    /// </summary>
    public static Quaternion ToQuaternion(this Transform transform)
    {
      Quaternion quaternion = new Quaternion();
      // A real transform is still accepted if RhinoCommon can extract a rotation quaternion from
      // it; otherwise an ArgumentException is thrown.
      if (!transform.IsQuaternion())
      {
        if (transform.GetQuaternion(out quaternion))
          return quaternion;

        throw new ArgumentException("Transform is not a quaternion in disguise.");
      }

      // A disguised quaternion keeps its components A..D in the first row, in that order.
      return new Quaternion(transform.M00, transform.M01, transform.M02, transform.M03);
    }

    /// <summary>
    /// Makes a transform that is really a quaternion in disguise out of a quaternion.
    /// This is a power-user level extension method and it's unlikely that you'll need this,
    /// unless you're writing low level code. <see cref="Grasshopper2.Types.Geo.CQuaternion"/>
    /// </summary>
    public static Transform ToTransform(this Quaternion quaternion)
    {
      // Starting from zero leaves every other cell at 0, so only M33 and the first row carry
      // information.
      Transform xform = Transform.ZeroTransformation;
      xform.M33 = QCode;
      xform.M00 = quaternion.A;
      xform.M01 = quaternion.B; 
      xform.M02 = quaternion.C;
      xform.M03 = quaternion.D;

      return xform;
    }

    /// <summary>
    /// If this instance of transform is actually a quaternion in disguise,
    /// then return its Transform representation. Otherwise, return it unchanged.
    /// </summary>
    /// <returns>
    /// A new and truly converted instance of <see cref="Rhino.Geometry.Transform" /> object
    /// if the transform was really a quaternion in disguise, otherwise a duplicate of the
    /// current instance.
    /// </returns>
    public static Transform ToTransform(this Transform transform)
    {
      // Disguised quaternions become rotation matrices; a quaternion that yields no rotation falls
      // back to Identity rather than failing.
      if (transform.IsQuaternion())
      {
        Quaternion quaternion = transform.ToQuaternion();
        
        if (quaternion.GetRotation(out double angle, out Vector3d axis))
          return Transform.Rotation(angle, axis, Point3d.Origin);
        else
          return Transform.Identity;
      }

      // Default: Return a copy.
      return transform;
    }

    /// <summary>
    /// Returns true when the transform maps a onto b within tolerance; a is a copy, so the caller's
    /// point is untouched.
    /// </summary>
    public static bool IsCorrect(this Transform transform, Point3d a, Point3d b, double tolerance)
    {
      a.Transform(transform);
      return (a.DistanceTo(b) <= tolerance);
    }

    /// <summary>
    /// The out vector is always filled from the last column, even when the method returns false.
    /// </summary>
    public static bool IsTranslation(this Transform transform, out Vector3d translation)
    {
      translation = new Vector3d(transform.M03, transform.M13, transform.M23);

      return
         Een(transform.M00) &&
         Nul(transform.M01) &&
         Nul(transform.M02) &&
         Nul(transform.M10) &&
         Een(transform.M11) &&
         Nul(transform.M12) &&
         Nul(transform.M20) &&
         Nul(transform.M21) &&
         Een(transform.M22) &&
         Nul(transform.M30) &&
         Nul(transform.M31) &&
         Nul(transform.M32) &&
         Een(transform.M33);
    }

    /// <summary>
    /// Detects rotation numerically by sampling points, rather than by decomposing the matrix.
    /// </summary>
    public static bool IsRotation(this Transform transform, out Line axis, out Angle angle)
    {
      axis = default; angle = default;

      // A rotation keeps volume, so a 3x3 determinant of magnitude other than 1 rejects the
      // transform early; the magnitude check also lets reflections through.
      if (Math.Abs(Math.Abs(
        transform.M00 * (transform.M11 * transform.M22 - transform.M12 * transform.M21) -
        transform.M01 * (transform.M10 * transform.M22 - transform.M12 * transform.M20) +
        transform.M02 * (transform.M10 * transform.M21 - transform.M11 * transform.M20)) - 1.0) > 1e-8) return false;

      // 16 low-discrepancy samples in the unit cube, later remapped to [-1,1]^3.
      PseudoRandom.VanDerCorputUnitCube(16, out double[] x, out double[] y, out double[] z);

      var dirs = new List<double>();
      var cirs = new List<Circle>();
      var pnts = new List<Point3d>();
      for (int i = 0; i < x.Length; i++)
      {
        Point3d pi = new Point3d(2 * x[i] - 1, 2 * y[i] - 1, 2 * z[i] - 1);
        Point3d pj = transform * pi;
        // Points that do not move lie on the axis and give no orbit, so they are skipped.
        if (pi.EpsilonEquals(pj, 1e-12)) { continue; }

        Point3d pk = transform * pj;
        // A point that returns after two steps was turned 180 degrees; the chord midpoint lies on
        // the axis but yields no usable circle.
        if (pi.EpsilonEquals(pk, 1e-12)) { pnts.Add(0.5 * pi + 0.5 * pj); continue; }

        Circle circle = new Circle(pi, pj, pk);
        if (!circle.IsValid) continue;

        pnts.Add(circle.Center); cirs.Add(circle);

        Vector3d m = pi - circle.Center;
        Vector3d n = pj - circle.Center;
        dirs.Add(Vector3d.VectorAngle(m, n));
      }

      // At most two samples may fail to give a circle (or, for a half-turn, a chord midpoint);
      // with fewer the evidence is too thin.
      if (cirs.Count < x.Length - 2 && (cirs.Count > 0 || pnts.Count < x.Length - 2)) return false;

      // Every orbit centre and half-turn midpoint must be collinear; that line is the rotation
      // axis.
      if (!Line.TryFitLineToPoints(pnts, out axis)) return false;
      
      for (int i = 0; i < pnts.Count; i++)
        if (axis.DistanceTo(pnts[i], false) > 1e-6) return false;

      double tol = 0.0017453292519943296; // 0.1 degrees in radians.
      // All orbit planes must share one normal and all sampled angles must agree within 0.1
      // degree.
      for (int i = 1; i < dirs.Count; i++)
      {
        Vector3d m = cirs[0].Normal;
        if (m.IsParallelTo(cirs[i].Normal, tol) == 0) return false;
        if (Math.Abs(dirs[0] - dirs[i]) > tol) return false;
      }

      // VectorAngle is unsigned, so the angle found lies in [0, 180] degrees and carries no
      // direction.
      angle = Angle.FromDegrees(dirs.Count == 0 ? 180.0 : 360 / (2 * Math.PI) * dirs.Average());
      return true;
    }

    /// <summary>
    /// Nul and Een test for 0 and 1 with an absolute tolerance of 1e-10.
    /// </summary>
    static bool Nul(double n) => Math.Abs(n) < 1e-10;
    static bool Een(double n) => Math.Abs(1.0 - n) < 1e-10;
  }
}
