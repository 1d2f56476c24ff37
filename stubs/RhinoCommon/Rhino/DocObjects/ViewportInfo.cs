// Stand-in for the host SDK: Rhino.DocObjects.ViewportInfo, a camera and view frustum with the plain
// math of a viewing projection: camera frame, frustum planes and corners, lens length, dollying, and
// the world / camera / screen transformations (clip space is OpenGL style, the screen 1000 pixels square).
using System;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class ViewportInfo : Runtime.CommonObject
  {
    /// <summary>
    /// The screen port is fixed at 1000 by 1000 pixels for every screen transform, whereas a Rhino
    /// ViewportInfo uses whatever screen port has been set on it.
    /// </summary>
    const double ScreenSize = 1000.0;
    Point3d m_location = new Point3d(0, 0, 100);
    Vector3d m_direction = new Vector3d(0, 0, -1);
    Vector3d m_up = new Vector3d(0, 1, 0);
    double m_left = -20, m_right = 20, m_bottom = -20, m_top = 20, m_near = 0.1, m_far = 1000;
    bool m_parallel = true;

    public ViewportInfo() { }

    public ViewportInfo(ViewportInfo other)
    {
      m_location = other.m_location; m_direction = other.m_direction; m_up = other.m_up;
      m_left = other.m_left; m_right = other.m_right; m_bottom = other.m_bottom; m_top = other.m_top;
      m_near = other.m_near; m_far = other.m_far; m_parallel = other.m_parallel;
      IsTwoPointPerspectiveProjection = other.IsTwoPointPerspectiveProjection;
      TargetPoint = other.TargetPoint;
    }

    /// <summary>
    /// Unlike Rhino, which copies the viewport's whole projection, this keeps the default frustum
    /// and computes the up vector from world Z instead of copying the viewport's own. It places the
    /// target 100 times the direction vector ahead, so a direction of length 2 puts it 200 units
    /// away.
    /// </summary>
    public ViewportInfo(RhinoViewport viewport)
    {
      m_parallel = viewport.IsParallelProjection;
      SetCameraLocation(viewport.CameraLocation);
      SetCameraDirection(viewport.CameraDirection);
      SetCameraUp(CalculateCameraUpDirection(viewport.CameraLocation, viewport.CameraDirection, 0.0));
      TargetPoint = viewport.CameraLocation + viewport.CameraDirection * 100.0;
    }

    public Point3d CameraLocation => m_location;
    public Vector3d CameraDirection => m_direction;
    public Vector3d CameraUp => m_up;
    public Point3d TargetPoint { get; set; } = Point3d.Origin;

    public Vector3d CameraZ
    {
      get
      {
        var z = -m_direction;
        z.Unitize();
        return z;
      }
    }

    public Vector3d CameraY
    {
      get
      {
        var z = CameraZ;
        var y = m_up - (m_up * z) * z;
        y.Unitize();
        return y;
      }
    }

    public Vector3d CameraX => Vector3d.CrossProduct(CameraY, CameraZ);

    public bool SetCameraLocation(Point3d location)
    {
      if (!location.IsValid)
        return false;
      m_location = location;
      return true;
    }

    public bool SetCameraDirection(Vector3d direction)
    {
      if (!direction.IsValid || direction.IsZero)
        return false;
      m_direction = direction;
      return true;
    }

    public bool SetCameraUp(Vector3d up)
    {
      if (!up.IsValid || up.IsZero || Vector3d.CrossProduct(up, m_direction).IsZero)
        return false;
      m_up = up;
      return true;
    }

    /// <summary>World Z made square to the direction (world Y when looking along Z), turned by the angle about the direction.</summary>
    public static Vector3d CalculateCameraUpDirection(Point3d location, Vector3d direction, double angle)
    {
      var dir = direction;
      if (!dir.Unitize())
        return Vector3d.Unset;
      var up = Vector3d.ZAxis - (Vector3d.ZAxis * dir) * dir;
      if (!up.Unitize())
      {
        up = Vector3d.YAxis - (Vector3d.YAxis * dir) * dir;
        up.Unitize();
      }
      if (angle != 0.0)
        up = Transform.Rotation(angle, dir, Point3d.Origin) * up;
      return up;
    }

    public bool IsParallelProjection
    {
      get => m_parallel;
      set
      {
        m_parallel = value;
        if (value)
          IsTwoPointPerspectiveProjection = false;
      }
    }

    public bool IsPerspectiveProjection
    {
      get => !m_parallel;
      set => IsParallelProjection = !value;
    }

    public bool IsTwoPointPerspectiveProjection { get; private set; }

    public bool GetFrustum(out double left, out double right, out double bottom, out double top, out double nearDistance, out double farDistance)
    {
      left = m_left; right = m_right; bottom = m_bottom; top = m_top; nearDistance = m_near; farDistance = m_far;
      return true;
    }

    public bool SetFrustum(double left, double right, double bottom, double top, double nearDistance, double farDistance)
    {
      if (!(left < right) || !(bottom < top) || !(nearDistance < farDistance) || (!m_parallel && nearDistance <= 0.0))
        return false;
      m_left = left; m_right = right; m_bottom = bottom; m_top = top; m_near = nearDistance; m_far = farDistance;
      return true;
    }

    public bool SetFrustumNearFar(double nearDistance, double farDistance)
    {
      if (!(nearDistance < farDistance) || (!m_parallel && nearDistance <= 0.0))
        return false;
      if (!m_parallel)
        Scale(nearDistance / m_near);
      m_near = nearDistance;
      m_far = farDistance;
      return true;
    }

    void Scale(double s)
    {
      m_left *= s; m_right *= s; m_bottom *= s; m_top *= s;
    }

    public double FrustumAspect => (m_right - m_left) / (m_top - m_bottom);
    public bool IsFrustumLeftRightSymmetric => m_left == -m_right;
    public bool IsFrustumTopBottomSymmetric => m_bottom == -m_top;

    public Point3d FrustumCenter => CameraPoint(0.5 * (m_left + m_right), 0.5 * (m_bottom + m_top), 0.5 * (m_near + m_far), true);

    /// <summary>Distance to the target along the view direction, or the middle of the frustum.</summary>
    public double TargetDistance(bool useFrustumCenterFallback)
    {
      if (TargetPoint.IsValid)
      {
        double d = (TargetPoint - m_location) * -CameraZ;
        if (d > 0.0)
          return d;
      }
      return useFrustumCenterFallback ? 0.5 * (m_near + m_far) : RhinoMath.UnsetValue;
    }

    /// <summary>The world point at camera coordinates (x, y) on the frame at depth; perspective frames grow with depth.</summary>
    Point3d CameraPoint(double x, double y, double depth, bool atDepthInFrame)
    {
      double s = m_parallel || !atDepthInFrame ? 1.0 : depth / m_near;
      return m_location + (x * s) * CameraX + (y * s) * CameraY - depth * CameraZ;
    }

    Point3d[] Corners(double depth) => new[]
    {
      CameraPoint(m_left, m_bottom, depth, true), CameraPoint(m_right, m_bottom, depth, true),
      CameraPoint(m_left, m_top, depth, true), CameraPoint(m_right, m_top, depth, true)
    };

    public Point3d[] GetNearPlaneCorners() => Corners(m_near);
    public Point3d[] GetFarPlaneCorners() => Corners(m_far);
    public Point3d[] GetFramePlaneCorners(double depth) => Corners(depth);

    // Frustum planes: every normal points into the frustum.
    public Plane FrustumNearPlane => new Plane(m_location - m_near * CameraZ, -CameraX, CameraY);
    public Plane FrustumFarPlane => new Plane(m_location - m_far * CameraZ, CameraX, CameraY);

    Vector3d Depth(Point3d nearCorner, Point3d farCorner) => farCorner - nearCorner;

    public Plane FrustumLeftPlane
    {
      get
      {
        var n = GetNearPlaneCorners(); var f = GetFarPlaneCorners();
        return new Plane(n[0], Depth(n[0], f[0]), CameraY);
      }
    }

    public Plane FrustumRightPlane
    {
      get
      {
        var n = GetNearPlaneCorners(); var f = GetFarPlaneCorners();
        return new Plane(n[1], CameraY, Depth(n[1], f[1]));
      }
    }

    public Plane FrustumBottomPlane
    {
      get
      {
        var n = GetNearPlaneCorners(); var f = GetFarPlaneCorners();
        return new Plane(n[0], CameraX, Depth(n[0], f[0]));
      }
    }

    public Plane FrustumTopPlane
    {
      get
      {
        var n = GetNearPlaneCorners(); var f = GetFarPlaneCorners();
        return new Plane(n[2], Depth(n[2], f[2]), CameraX);
      }
    }

    public bool GetCameraAngles(out double halfDiagonalAngle, out double halfVerticalAngle, out double halfHorizontalAngle)
    {
      double w = 0.5 * (m_right - m_left), h = 0.5 * (m_top - m_bottom);
      halfHorizontalAngle = Math.Atan2(w, m_near);
      halfVerticalAngle = Math.Atan2(h, m_near);
      halfDiagonalAngle = Math.Atan2(Math.Sqrt(w * w + h * h), m_near);
      return !m_parallel;
    }

    /// <summary>Half the smaller field-of-view angle.</summary>
    public double CameraAngle
    {
      get
      {
        GetCameraAngles(out _, out double v, out double h);
        return Math.Min(v, h);
      }
    }

    /// <summary>Lens length on 35 mm film, whose smaller side (24 mm) spans the smaller frustum side.</summary>
    public double Camera35mmLensLength
    {
      get => 12.0 * m_near / (0.5 * Math.Min(m_right - m_left, m_top - m_bottom));
      set
      {
        if (!(value > 0.0))
          return;
        double half = 12.0 * m_near / value;
        Scale(half / (0.5 * Math.Min(m_right - m_left, m_top - m_bottom)));
      }
    }

    public bool ChangeToParallelProjection(bool symmetricFrustum)
    {
      if (!m_parallel)
        Scale(TargetDistance(true) / m_near);
      if (symmetricFrustum)
        MakeSymmetric();
      IsParallelProjection = true;
      return true;
    }

    public bool ChangeToPerspectiveProjection(double targetDistance, bool symmetricFrustum, double lensLength)
    {
      if (!RhinoMath.IsValidDouble(targetDistance) || targetDistance <= 0.0)
        targetDistance = TargetDistance(true);
      if (m_near <= 0.0 || m_near >= targetDistance)
        m_near = Math.Min(0.1, 0.01 * targetDistance);
      if (m_far <= targetDistance)
        m_far = 2.0 * targetDistance + m_near;
      if (m_parallel)
        Scale(m_near / targetDistance);
      m_parallel = false;
      IsTwoPointPerspectiveProjection = false;
      if (symmetricFrustum)
        MakeSymmetric();
      if (RhinoMath.IsValidDouble(lensLength) && lensLength > 0.0)
        Camera35mmLensLength = lensLength;
      return true;
    }

    public bool ChangeToTwoPointPerspectiveProjection(double targetDistance, Vector3d up, double lensLength)
    {
      if (!ChangeToPerspectiveProjection(targetDistance, true, lensLength))
        return false;
      if (up.IsValid && !up.IsZero)
        SetCameraUp(up);
      IsTwoPointPerspectiveProjection = true;
      return true;
    }

    void MakeSymmetric()
    {
      double w = 0.5 * (m_right - m_left), h = 0.5 * (m_top - m_bottom);
      m_left = -w; m_right = w; m_bottom = -h; m_top = h;
    }

    /// <summary>Moves the camera back along its direction so the box (times the border) fills the view.</summary>
    public bool DollyExtents(BoundingBox cameraCoordinateBoundingBox, double border)
    {
      var box = cameraCoordinateBoundingBox;
      if (!box.IsValid)
        return false;
      if (border <= 0.0)
        border = 1.0;
      var center = box.Center;
      double radius = 0.5 * box.Diagonal.Length * border;
      if (radius <= 0.0)
        radius = 1.0;
      var dir = -CameraZ;
      if (m_parallel)
      {
        double aspect = FrustumAspect;
        double half_h = aspect >= 1.0 ? radius : radius / aspect;
        m_left = -half_h * aspect; m_right = half_h * aspect; m_bottom = -half_h; m_top = half_h;
        m_location = center - 2.0 * radius * dir;
        m_near = 0.01 * radius;
        m_far = 4.0 * radius;
      }
      else
      {
        double distance = radius / Math.Sin(CameraAngle);
        m_location = center - distance * dir;
        double near = Math.Max(0.001 * distance, distance - 1.1 * radius);
        Scale(near / m_near);
        m_near = near;
        m_far = distance + 1.1 * radius;
      }
      TargetPoint = center;
      return true;
    }

    public bool TransformCamera(Transform xform)
    {
      m_location = xform * m_location;
      m_direction = xform * m_direction;
      m_up = xform * m_up;
      if (TargetPoint.IsValid)
        TargetPoint = xform * TargetPoint;
      return true;
    }

    Transform WorldToCamera()
    {
      Vector3d x = CameraX, y = CameraY, z = CameraZ;
      var o = m_location - Point3d.Origin;
      var m = Transform.Identity;
      m[0, 0] = x.X; m[0, 1] = x.Y; m[0, 2] = x.Z; m[0, 3] = -(x * o);
      m[1, 0] = y.X; m[1, 1] = y.Y; m[1, 2] = y.Z; m[1, 3] = -(y * o);
      m[2, 0] = z.X; m[2, 1] = z.Y; m[2, 2] = z.Z; m[2, 3] = -(z * o);
      return m;
    }

    Transform CameraToScreen()
    {
      // Clip [-1,1] to a screen port with y down.
      var screen = Transform.Identity;
      screen[0, 0] = 0.5 * ScreenSize; screen[0, 3] = 0.5 * ScreenSize;
      screen[1, 1] = -0.5 * ScreenSize; screen[1, 3] = 0.5 * ScreenSize;
      return screen * CameraToClip();
    }

    Transform CameraToClip()
    {
      double l = m_left, r = m_right, b = m_bottom, t = m_top, n = m_near, f = m_far;
      var clip = Transform.ZeroTransformation;
      if (m_parallel)
      {
        clip[0, 0] = 2 / (r - l); clip[0, 3] = -(r + l) / (r - l);
        clip[1, 1] = 2 / (t - b); clip[1, 3] = -(t + b) / (t - b);
        clip[2, 2] = -2 / (f - n); clip[2, 3] = -(f + n) / (f - n);
        clip[3, 3] = 1;
      }
      else
      {
        clip[0, 0] = 2 * n / (r - l); clip[0, 2] = (r + l) / (r - l);
        clip[1, 1] = 2 * n / (t - b); clip[1, 2] = (t + b) / (t - b);
        clip[2, 2] = -(f + n) / (f - n); clip[2, 3] = -2 * f * n / (f - n);
        clip[3, 2] = -1;
      }
      return clip;
    }

    Transform FromWorld(CoordinateSystem system)
    {
      switch (system)
      {
        case CoordinateSystem.Camera: return WorldToCamera();
        case CoordinateSystem.Clip: return CameraToClip() * WorldToCamera();
        case CoordinateSystem.Screen: return CameraToScreen() * WorldToCamera();
        default: return Transform.Identity;
      }
    }

    public Transform GetXform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem)
    {
      if (!FromWorld(sourceSystem).TryGetInverse(out var to_world))
        return Transform.Unset;
      return FromWorld(destinationSystem) * to_world;
    }
  }
}
