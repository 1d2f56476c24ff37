// Stand-in for the host SDK: Rhino.Geometry.Transform (a 4x4 matrix acting on homogeneous points).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Transform : IEquatable<Transform>, IComparable<Transform>, IComparable
  {
    double m_00, m_01, m_02, m_03;
    double m_10, m_11, m_12, m_13;
    double m_20, m_21, m_22, m_23;
    double m_30, m_31, m_32, m_33;

    /// <summary>A matrix with <paramref name="diagonalValue"/> on the diagonal and zero elsewhere.</summary>
    public Transform(double diagonalValue) : this()
    {
      m_00 = m_11 = m_22 = m_33 = diagonalValue;
    }

    public Transform(Transform value) : this() { this = value; }

    public double M00 { get => m_00; set => m_00 = value; }
    public double M01 { get => m_01; set => m_01 = value; }
    public double M02 { get => m_02; set => m_02 = value; }
    public double M03 { get => m_03; set => m_03 = value; }
    public double M10 { get => m_10; set => m_10 = value; }
    public double M11 { get => m_11; set => m_11 = value; }
    public double M12 { get => m_12; set => m_12 = value; }
    public double M13 { get => m_13; set => m_13 = value; }
    public double M20 { get => m_20; set => m_20 = value; }
    public double M21 { get => m_21; set => m_21 = value; }
    public double M22 { get => m_22; set => m_22 = value; }
    public double M23 { get => m_23; set => m_23 = value; }
    public double M30 { get => m_30; set => m_30 = value; }
    public double M31 { get => m_31; set => m_31 = value; }
    public double M32 { get => m_32; set => m_32 = value; }
    public double M33 { get => m_33; set => m_33 = value; }

    public double this[int row, int column]
    {
      get
      {
        // The getter checks only row*4+column, so [0,5] reads M11 and [1,-1] reads M03 in this
        // stub, unlike RhinoCommon, which throws IndexOutOfRangeException for any row or column
        // outside 0 to 3, as the setter here does.
        switch (row * 4 + column)
        {
          case 0: return m_00; case 1: return m_01; case 2: return m_02; case 3: return m_03;
          case 4: return m_10; case 5: return m_11; case 6: return m_12; case 7: return m_13;
          case 8: return m_20; case 9: return m_21; case 10: return m_22; case 11: return m_23;
          case 12: return m_30; case 13: return m_31; case 14: return m_32; case 15: return m_33;
        }
        throw new IndexOutOfRangeException();
      }
      set
      {
        if (row < 0 || row > 3 || column < 0 || column > 3) throw new IndexOutOfRangeException();
        switch (row * 4 + column)
        {
          case 0: m_00 = value; break; case 1: m_01 = value; break; case 2: m_02 = value; break; case 3: m_03 = value; break;
          case 4: m_10 = value; break; case 5: m_11 = value; break; case 6: m_12 = value; break; case 7: m_13 = value; break;
          case 8: m_20 = value; break; case 9: m_21 = value; break; case 10: m_22 = value; break; case 11: m_23 = value; break;
          case 12: m_30 = value; break; case 13: m_31 = value; break; case 14: m_32 = value; break; case 15: m_33 = value; break;
        }
      }
    }

    #region factories
    public static Transform Identity => new Transform(1.0);
    public static Transform ZeroTransformation => new Transform(0.0);
    public static Transform Unset
    {
      get
      {
        var xf = new Transform();
        for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) xf[r, c] = RhinoMath.UnsetValue;
        return xf;
      }
    }

    public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
    public static Transform Translation(double dx, double dy, double dz)
    {
      var xf = Identity;
      xf.m_03 = dx; xf.m_13 = dy; xf.m_23 = dz;
      return xf;
    }

    public static Transform Scale(Point3d anchor, double scaleFactor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);

    public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
    {
      var local = Identity;
      local.m_00 = xScaleFactor; local.m_11 = yScaleFactor; local.m_22 = zScaleFactor;
      return ChangeBasis(plane, Plane.WorldXY) * local * ChangeBasis(Plane.WorldXY, plane);
    }

    public static Transform Rotation(double angleRadians, Point3d rotationCenter)
      => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);

    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
      => Rotation(Math.Sin(angleRadians), Math.Cos(angleRadians), rotationAxis, rotationCenter);

    public static Transform Rotation(double sinAngle, double cosAngle, Vector3d rotationAxis, Point3d rotationCenter)
    {
      var xf = Identity;
      var axis = rotationAxis;
      if (!axis.Unitize()) return xf;
      double len = Math.Sqrt(sinAngle * sinAngle + cosAngle * cosAngle);
      if (!(len > 0.0)) return xf;
      double s = sinAngle / len, c = cosAngle / len, t = 1.0 - c;
      double x = axis.X, y = axis.Y, z = axis.Z;
      xf.m_00 = t * x * x + c; xf.m_01 = t * x * y - s * z; xf.m_02 = t * x * z + s * y;
      xf.m_10 = t * x * y + s * z; xf.m_11 = t * y * y + c; xf.m_12 = t * y * z - s * x;
      xf.m_20 = t * x * z - s * y; xf.m_21 = t * y * z + s * x; xf.m_22 = t * z * z + c;
      xf.SetFixedPoint(rotationCenter);
      return xf;
    }

    /// <summary>The smallest rotation about the center that turns startDirection into endDirection.</summary>
    public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
    {
      if (!startDirection.Unitize() || !endDirection.Unitize()) return Identity;
      double cos = startDirection * endDirection;
      var axis = Vector3d.CrossProduct(startDirection, endDirection);
      double sin = axis.Length;
      if (sin <= RhinoMath.ZeroTolerance)
      {
        if (cos > 0.0) return Identity;
        axis.PerpendicularTo(startDirection);
        return Rotation(0.0, -1.0, axis, rotationCenter);
      }
      return Rotation(sin, cos, axis, rotationCenter);
    }

    /// <summary>Tait-Bryan rotation: roll about X, then pitch about Y, then yaw about Z.</summary>
    public static Transform RotationZYX(double yaw, double pitch, double roll)
      => Rotation(yaw, Vector3d.ZAxis, Point3d.Origin) * Rotation(pitch, Vector3d.YAxis, Point3d.Origin) * Rotation(roll, Vector3d.XAxis, Point3d.Origin);

    /// <summary>Euler rotation: gamma about Z, then beta about Y, then alpha about Z.</summary>
    public static Transform RotationZYZ(double alpha, double beta, double gamma)
      => Rotation(alpha, Vector3d.ZAxis, Point3d.Origin) * Rotation(beta, Vector3d.YAxis, Point3d.Origin) * Rotation(gamma, Vector3d.ZAxis, Point3d.Origin);

    /// <summary>Maps plane0 (its origin and axes) onto plane1.</summary>
    public static Transform PlaneToPlane(Plane plane0, Plane plane1)
      => ChangeBasis(plane1, Plane.WorldXY) * ChangeBasis(Plane.WorldXY, plane0);

    /// <summary>Maps coordinates relative to plane0 into coordinates relative to plane1.</summary>
    public static Transform ChangeBasis(Plane plane0, Plane plane1)
    {
      if (!FrameMatrix(plane1).TryGetInverse(out var inverse1)) return Unset;
      return inverse1 * FrameMatrix(plane0);
    }

    /// <summary>Maps coordinates relative to the initial basis into coordinates relative to the final basis.</summary>
    public static Transform ChangeBasis(Vector3d initialBasisX, Vector3d initialBasisY, Vector3d initialBasisZ, Vector3d finalBasisX, Vector3d finalBasisY, Vector3d finalBasisZ)
    {
      var b1 = ColumnMatrix(Point3d.Origin, finalBasisX, finalBasisY, finalBasisZ);
      if (!b1.TryGetInverse(out var inverse1)) return Unset;
      return inverse1 * ColumnMatrix(Point3d.Origin, initialBasisX, initialBasisY, initialBasisZ);
    }

    public static Transform PlanarProjection(Plane plane)
    {
      var n = plane.ZAxis;
      n.Unitize();
      var xf = Identity;
      for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
          xf[r, c] -= n[r] * n[c];
      double d = new Vector3d(plane.Origin) * n;
      xf.m_03 = d * n.X; xf.m_13 = d * n.Y; xf.m_23 = d * n.Z;
      return xf;
    }

    /// <summary>Projection onto the plane along a direction.</summary>
    public static Transform ProjectAlong(Plane plane, Vector3d direction)
    {
      var n = plane.ZAxis;
      n.Unitize();
      double dn = direction * n;
      if (Math.Abs(dn) <= RhinoMath.ZeroTolerance) return Unset;
      var xf = Identity;
      for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
          xf[r, c] -= direction[r] * n[c] / dn;
      double d = (new Vector3d(plane.Origin) * n) / dn;
      xf.m_03 = d * direction.X; xf.m_13 = d * direction.Y; xf.m_23 = d * direction.Z;
      return xf;
    }

    public static Transform Mirror(Plane mirrorPlane) => Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);

    public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
    {
      var n = normalToMirrorPlane;
      n.Unitize();
      var xf = Identity;
      for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
          xf[r, c] -= 2.0 * n[r] * n[c];
      double d = 2.0 * (new Vector3d(pointOnMirrorPlane) * n);
      xf.m_03 = d * n.X; xf.m_13 = d * n.Y; xf.m_23 = d * n.Z;
      return xf;
    }

    /// <summary>Maps the plane axes onto x, y and z, keeping the plane origin fixed.</summary>
    public static Transform Shear(Plane plane, Vector3d x, Vector3d y, Vector3d z)
    {
      var target = ColumnMatrix(Point3d.Origin, x, y, z);
      var frame = ColumnMatrix(Point3d.Origin, plane.XAxis, plane.YAxis, plane.ZAxis);
      var xf = target * frame.Transpose();
      xf.SetFixedPoint(plane.Origin);
      return xf;
    }

    public static Transform Multiply(Transform a, Transform b) => a * b;
    #endregion

    #region helpers
    static Transform FrameMatrix(Plane plane) => ColumnMatrix(plane.Origin, plane.XAxis, plane.YAxis, plane.ZAxis);

    static Transform ColumnMatrix(Point3d origin, Vector3d x, Vector3d y, Vector3d z)
    {
      var xf = Identity;
      xf.m_00 = x.X; xf.m_01 = y.X; xf.m_02 = z.X; xf.m_03 = origin.X;
      xf.m_10 = x.Y; xf.m_11 = y.Y; xf.m_12 = z.Y; xf.m_13 = origin.Y;
      xf.m_20 = x.Z; xf.m_21 = y.Z; xf.m_22 = z.Z; xf.m_23 = origin.Z;
      return xf;
    }

    // Sets the translation column so that the linear part acts about the given point.
    void SetFixedPoint(Point3d p)
    {
      m_03 = p.X - (m_00 * p.X + m_01 * p.Y + m_02 * p.Z);
      m_13 = p.Y - (m_10 * p.X + m_11 * p.Y + m_12 * p.Z);
      m_23 = p.Z - (m_20 * p.X + m_21 * p.Y + m_22 * p.Z);
    }

    Transform LinearPart()
    {
      var xf = this;
      xf.m_03 = xf.m_13 = xf.m_23 = 0.0;
      xf.m_30 = xf.m_31 = xf.m_32 = 0.0;
      xf.m_33 = 1.0;
      return xf;
    }

    double Determinant3x3 => m_00 * (m_11 * m_22 - m_12 * m_21) - m_01 * (m_10 * m_22 - m_12 * m_20) + m_02 * (m_10 * m_21 - m_11 * m_20);

    // True when the linear part equals scale times an orthogonal matrix.
    bool IsScaledOrthogonal(double scale, double tolerance)
    {
      for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++)
        {
          double dot = this[0, i] * this[0, j] + this[1, i] * this[1, j] + this[2, i] * this[2, j];
          double expected = i == j ? scale * scale : 0.0;
          if (Math.Abs(dot - expected) > tolerance * Math.Max(1.0, scale * scale)) return false;
        }
      return true;
    }
    #endregion

    #region properties
    public bool IsValid
    {
      get
      {
        for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (!RhinoMath.IsValidDouble(this[r, c])) return false;
        return true;
      }
    }

    public bool IsIdentity
    {
      get
      {
        for (int r = 0; r < 4; r++)
          for (int c = 0; c < 4; c++)
            if (Math.Abs(this[r, c] - (r == c ? 1.0 : 0.0)) > RhinoMath.ZeroTolerance) return false;
        return true;
      }
    }

    public bool IsZero
    {
      get
      {
        for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (this[r, c] != 0.0) return false;
        return true;
      }
    }

    public bool IsAffine => IsValid && m_30 == 0.0 && m_31 == 0.0 && m_32 == 0.0 && m_33 == 1.0;
    public bool IsLinear => IsAffine && m_03 == 0.0 && m_13 == 0.0 && m_23 == 0.0;

    public double Determinant
    {
      get
      {
        double s0 = m_00 * m_11 - m_10 * m_01, s1 = m_00 * m_12 - m_10 * m_02, s2 = m_00 * m_13 - m_10 * m_03;
        double s3 = m_01 * m_12 - m_11 * m_02, s4 = m_01 * m_13 - m_11 * m_03, s5 = m_02 * m_13 - m_12 * m_03;
        double c5 = m_22 * m_33 - m_32 * m_23, c4 = m_21 * m_33 - m_31 * m_23, c3 = m_21 * m_32 - m_31 * m_22;
        double c2 = m_20 * m_33 - m_30 * m_23, c1 = m_20 * m_32 - m_30 * m_22, c0 = m_20 * m_31 - m_30 * m_21;
        return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
      }
    }

    public TransformRigidType RigidType => IsRigid(RhinoMath.SqrtEpsilon);

    /// <summary>A rigid, orientation keeping transform whose linear part is not the identity (a screw motion counts too).</summary>
    public bool IsRotation => RigidType == TransformRigidType.Rigid && !LinearPart().IsIdentity;

    public TransformSimilarityType SimilarityType
    {
      get
      {
        if (!IsAffine) return TransformSimilarityType.NotSimilarity;
        double det = Determinant3x3;
        if (det == 0.0) return TransformSimilarityType.NotSimilarity;
        double scale = Math.Pow(Math.Abs(det), 1.0 / 3.0);
        if (!IsScaledOrthogonal(scale, RhinoMath.SqrtEpsilon)) return TransformSimilarityType.NotSimilarity;
        return det > 0 ? TransformSimilarityType.OrientationPreserving : TransformSimilarityType.OrientationReversing;
      }
    }
    #endregion

    #region methods
    public TransformRigidType IsRigid(double tolerance)
    {
      if (!IsAffine || !IsScaledOrthogonal(1.0, tolerance)) return TransformRigidType.NotRigid;
      return Determinant3x3 > 0 ? TransformRigidType.Rigid : TransformRigidType.RigidReversing;
    }

    public bool TryGetInverse(out Transform inverseTransform)
    {
      var a = new double[4, 8];
      for (int r = 0; r < 4; r++)
      {
        for (int c = 0; c < 4; c++) a[r, c] = this[r, c];
        a[r, 4 + r] = 1.0;
      }
      for (int col = 0; col < 4; col++)
      {
        int pivot = col;
        for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
        if (Math.Abs(a[pivot, col]) <= 1e-300 || !IsValid)
        {
          inverseTransform = Unset;
          return false;
        }
        if (pivot != col)
          for (int c = 0; c < 8; c++) { double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t; }
        double p = a[col, col];
        for (int c = 0; c < 8; c++) a[col, c] /= p;
        for (int r = 0; r < 4; r++)
        {
          if (r == col) continue;
          double f = a[r, col];
          if (f == 0.0) continue;
          for (int c = 0; c < 8; c++) a[r, c] -= f * a[col, c];
        }
      }
      inverseTransform = new Transform();
      for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) inverseTransform[r, c] = a[r, 4 + c];
      return true;
    }

    public double[] ToDoubleArray(bool rowDominant)
    {
      var values = new double[16];
      for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) values[rowDominant ? 4 * r + c : 4 * c + r] = this[r, c];
      return values;
    }

    public Transform Transpose()
    {
      var xf = new Transform();
      for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) xf[r, c] = this[c, r];
      return xf;
    }

    public Point3d[] TransformList(IEnumerable<Point3d> points)
    {
      var result = new List<Point3d>();
      foreach (var p in points) result.Add(this * p);
      return result.ToArray();
    }

    public bool DecomposeAffine(out Vector3d translation, out Transform linear)
    {
      translation = new Vector3d(m_03, m_13, m_23);
      linear = LinearPart();
      return IsAffine;
    }

    public TransformRigidType DecomposeRigid(out Vector3d translation, out Transform rotation, double tolerance)
    {
      translation = new Vector3d(m_03, m_13, m_23);
      rotation = LinearPart();
      return IsRigid(tolerance);
    }

    public TransformSimilarityType DecomposeSimilarity(out Vector3d translation, out double dilation, out Transform rotation, double tolerance)
    {
      translation = new Vector3d(m_03, m_13, m_23);
      rotation = Identity;
      dilation = 1.0;
      if (!IsAffine) return TransformSimilarityType.NotSimilarity;
      double det = Determinant3x3;
      if (det == 0.0) return TransformSimilarityType.NotSimilarity;
      double scale = Math.Pow(Math.Abs(det), 1.0 / 3.0);
      if (!IsScaledOrthogonal(scale, tolerance)) return TransformSimilarityType.NotSimilarity;
      dilation = det > 0 ? scale : -scale;
      rotation = LinearPart();
      for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) rotation[r, c] /= dilation;
      return det > 0 ? TransformSimilarityType.OrientationPreserving : TransformSimilarityType.OrientationReversing;
    }

    /// <summary>Angles of a rotation written as RotationZYX(yaw, pitch, roll).</summary>
    public bool GetYawPitchRoll(out double yaw, out double pitch, out double roll)
    {
      yaw = pitch = roll = 0.0;
      if (IsRigid(RhinoMath.SqrtEpsilon) != TransformRigidType.Rigid) return false;
      pitch = -Math.Asin(Math.Max(-1.0, Math.Min(1.0, m_20)));
      if (Math.Abs(m_20) < 1.0 - 1e-12)
      {
        yaw = Math.Atan2(m_10, m_00);
        roll = Math.Atan2(m_21, m_22);
      }
      else
      {
        yaw = 0.0;
        roll = Math.Atan2(-m_12, m_11);
      }
      return true;
    }

    public bool GetQuaternion(out Quaternion quaternion)
    {
      quaternion = Quaternion.Zero;
      if (IsRigid(RhinoMath.SqrtEpsilon) != TransformRigidType.Rigid) return false;
      double trace = m_00 + m_11 + m_22;
      double a, b, c, d;
      if (trace > 0)
      {
        double s = 0.5 / Math.Sqrt(trace + 1.0);
        a = 0.25 / s; b = (m_21 - m_12) * s; c = (m_02 - m_20) * s; d = (m_10 - m_01) * s;
      }
      else if (m_00 > m_11 && m_00 > m_22)
      {
        double s = 2.0 * Math.Sqrt(1.0 + m_00 - m_11 - m_22);
        a = (m_21 - m_12) / s; b = 0.25 * s; c = (m_01 + m_10) / s; d = (m_02 + m_20) / s;
      }
      else if (m_11 > m_22)
      {
        double s = 2.0 * Math.Sqrt(1.0 + m_11 - m_00 - m_22);
        a = (m_02 - m_20) / s; b = (m_01 + m_10) / s; c = 0.25 * s; d = (m_12 + m_21) / s;
      }
      else
      {
        double s = 2.0 * Math.Sqrt(1.0 + m_22 - m_00 - m_11);
        a = (m_10 - m_01) / s; b = (m_02 + m_20) / s; c = (m_12 + m_21) / s; d = 0.25 * s;
      }
      quaternion = new Quaternion(a, b, c, d);
      return true;
    }
    #endregion

    #region operators
    public static Transform operator *(Transform a, Transform b)
    {
      var xf = new Transform();
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          xf[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
      return xf;
    }

    public static Point3d operator *(Transform m, Point3d p)
    {
      p.Transform(m);
      return p;
    }

    public static Vector3d operator *(Transform m, Vector3d v)
    {
      v.Transform(m);
      return v;
    }

    public static bool operator ==(Transform a, Transform b) => a.Equals(b);
    public static bool operator !=(Transform a, Transform b) => !a.Equals(b);

    public bool Equals(Transform other)
    {
      for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (this[r, c] != other[r, c]) return false;
      return true;
    }

    public override bool Equals(object obj) => obj is Transform t && Equals(t);

    public override int GetHashCode()
    {
      int h = 17;
      for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) h = h * 31 + this[r, c].GetHashCode();
      return h;
    }

    public int CompareTo(Transform other)
    {
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
        {
          int cmp = this[r, c].CompareTo(other[r, c]);
          if (cmp != 0) return cmp;
        }
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Transform t ? CompareTo(t) : throw new ArgumentException("Input must be of type Transform", nameof(obj));

    public override string ToString()
    {
      var ci = CultureInfo.InvariantCulture;
      return string.Format(ci, "R0=({0},{1},{2},{3}), R1=({4},{5},{6},{7}), R2=({8},{9},{10},{11}), R3=({12},{13},{14},{15})",
        m_00, m_01, m_02, m_03, m_10, m_11, m_12, m_13, m_20, m_21, m_22, m_23, m_30, m_31, m_32, m_33);
    }
    #endregion
  }
}
