// Stand-in for the host SDK: Rhino.Display.RhinoViewport, a viewport's camera, frustum and construction
// plane, kept in a ViewportInfo, so projections and zooming do their real math on a 1000 x 1000 pixel port.
using System;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>
  /// Keeps the camera in a ViewportInfo so that projection, frustum and zoom calls do real math.
  /// The port is always 1000 by 1000 pixels here, unlike the host, where Size and Bounds follow the
  /// window the viewport is drawn in.
  /// </summary>
  public class RhinoViewport
  {
    readonly ViewportInfo m_info = new ViewportInfo();
    ConstructionPlane m_cplane = new ConstructionPlane();

    internal RhinoViewport(RhinoView parent, string name, Point3d cameraLocation, Vector3d cameraDirection, bool parallel)
    {
      ParentView = parent;
      Name = name;
      m_info.IsParallelProjection = parallel;
      m_info.SetCameraLocation(cameraLocation);
      m_info.SetCameraDirection(cameraDirection);
      m_info.SetCameraUp(ViewportInfo.CalculateCameraUpDirection(cameraLocation, cameraDirection, 0.0));
      m_info.TargetPoint = Point3d.Origin;
      if (!parallel)
        m_info.ChangeToPerspectiveProjection(cameraLocation.DistanceTo(Point3d.Origin), true, 50.0);
      var z = -cameraDirection;
      m_cplane.Plane = Math.Abs(z.Z) > 0.5 ? Plane.WorldXY : Math.Abs(z.Y) > 0.5 ? Plane.WorldZX : Plane.WorldYZ;
    }

    public RhinoView ParentView { get; }
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; set; }
    public uint ChangeCounter { get; private set; }
    public DisplayModeDescription DisplayMode { get; set; } = new DisplayModeDescription();
    public Size Size => new Size(1000, 1000);
    public Rectangle Bounds => new Rectangle(System.Drawing.Point.Empty, Size);

    public Point3d CameraLocation => m_info.CameraLocation;
    public Vector3d CameraDirection => m_info.CameraDirection;
    public Vector3d CameraUp => m_info.CameraUp;
    public Vector3d CameraZ => m_info.CameraZ;
    public Point3d CameraTarget => m_info.TargetPoint;
    public bool IsParallelProjection => m_info.IsParallelProjection;
    public bool IsPerspectiveProjection => m_info.IsPerspectiveProjection;
    public bool ConstructionGridVisible { get; set; } = true;
    public bool ConstructionAxesVisible { get; set; } = true;

    void Changed()
    {
      ChangeCounter++;
      if (ParentView != null)
        RhinoView.OnModified(ParentView);
    }

    public void SetCameraDirection(Vector3d cameraDirection, bool updateTargetLocation)
    {
      m_info.SetCameraDirection(cameraDirection);
      if (updateTargetLocation)
        m_info.TargetPoint = m_info.CameraLocation + cameraDirection;
      Changed();
    }

    public void SetCameraTarget(Point3d targetLocation, bool updateCameraLocation)
    {
      if (updateCameraLocation)
        m_info.SetCameraLocation(targetLocation - m_info.TargetDistance(true) * m_info.CameraDirection / m_info.CameraDirection.Length);
      else
        m_info.SetCameraDirection(targetLocation - m_info.CameraLocation);
      m_info.TargetPoint = targetLocation;
      Changed();
    }

    public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength)
    {
      Changed();
      return m_info.ChangeToPerspectiveProjection(RhinoMath.UnsetValue, symmetricFrustum, lensLength);
    }

    public bool GetFrustum(out double left, out double right, out double bottom, out double top, out double nearDistance, out double farDistance) =>
      m_info.GetFrustum(out left, out right, out bottom, out top, out nearDistance, out farDistance);

    public bool GetCameraAngle(out double halfDiagonalAngle, out double halfVerticalAngle, out double halfHorizontalAngle) =>
      m_info.GetCameraAngles(out halfDiagonalAngle, out halfVerticalAngle, out halfHorizontalAngle);

    public Plane ConstructionPlane() => m_cplane.Plane;
    public ConstructionPlane GetConstructionPlane() => m_cplane;
    public void SetConstructionPlane(ConstructionPlane cplane) => m_cplane = cplane ?? new ConstructionPlane();

    public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem) => m_info.GetXform(sourceSystem, destinationSystem);

    public Point2d WorldToClient(Point3d worldPoint)
    {
      var p = GetTransform(CoordinateSystem.World, CoordinateSystem.Screen) * worldPoint;
      return new Point2d(p.X, p.Y);
    }

    /// <summary>The port is the whole screen here: client and screen coordinates are the same.</summary>
    public Point2d ClientToScreen(Point2d clientPoint) => clientPoint;

    /// <summary>The world line from the near to the far plane under the client point.</summary>
    public Line ClientToWorld(System.Drawing.Point clientPoint) => ClientToWorld(new Point2d(clientPoint.X, clientPoint.Y));
    public Line ClientToWorld(Point2d clientPoint) =>
      GetFrustumLine(clientPoint.X, clientPoint.Y, out var line) ? line : Line.Unset;

    /// <summary>The line from the near to the far plane under the client point.</summary>
    public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
    {
      worldLine = Line.Unset;
      if (!GetTransform(CoordinateSystem.Screen, CoordinateSystem.World).IsValid)
        return false;
      var to_world = GetTransform(CoordinateSystem.Screen, CoordinateSystem.World);
      // Screen depth runs from -1 (near) to 1 (far) in clip space.
      worldLine = new Line(to_world * new Point3d(screenX, screenY, -1.0), to_world * new Point3d(screenX, screenY, 1.0));
      return true;
    }

    /// <summary>The near clipping plane, its normal along the camera direction (into the frustum).</summary>
    public bool GetFrustumNearPlane(out Plane plane)
    {
      plane = Plane.Unset;
      if (!GetFrustumLine(0.5 * Size.Width, 0.5 * Size.Height, out var centre))
        return false;
      plane = new Plane(centre.From, CameraDirection);
      return plane.IsValid;
    }

    public bool GetFrustumLeftPlane(out Plane plane) => GetFrustumPlane(0, 0, 0, Size.Height, out plane);
    public bool GetFrustumRightPlane(out Plane plane) => GetFrustumPlane(Size.Width, 0, Size.Width, Size.Height, out plane);
    public bool GetFrustumTopPlane(out Plane plane) => GetFrustumPlane(0, 0, Size.Width, 0, out plane);
    public bool GetFrustumBottomPlane(out Plane plane) => GetFrustumPlane(0, Size.Height, Size.Width, Size.Height, out plane);

    /// <summary>The side plane of the frustum through the screen edge from (x0, y0) to (x1, y1), its normal pointing into the frustum.</summary>
    bool GetFrustumPlane(double x0, double y0, double x1, double y1, out Plane plane)
    {
      plane = Plane.Unset;
      if (!GetFrustumLine(x0, y0, out var a) || !GetFrustumLine(x1, y1, out var b) || !GetFrustumLine(0.5 * Size.Width, 0.5 * Size.Height, out var centre))
        return false;
      plane = new Plane(a.From, b.From, a.To);
      if (plane.ZAxis * (centre.From - a.From) < 0.0)
        plane = new Plane(a.From, a.To, b.From);
      return plane.IsValid;
    }

    /// <summary>Pixels per world unit at the point.</summary>

    public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
    {
      var a = WorldToClient(pointInFrustum);
      var b = WorldToClient(pointInFrustum + m_info.CameraX);
      pixelsPerUnit = a.DistanceTo(b);
      return pixelsPerUnit > 0.0;
    }

    public bool IsVisible(Point3d point)
    {
      var c = GetTransform(CoordinateSystem.World, CoordinateSystem.Screen) * point;
      return c.X >= 0 && c.X <= Size.Width && c.Y >= 0 && c.Y <= Size.Height && c.Z >= -1.0 && c.Z <= 1.0;
    }

    /// <summary>
    /// A box counts as visible only when one of its corners or its centre projects inside the port
    /// and the depth range. So a box that crosses the view with all of those points outside gives
    /// false, whereas the host tests the box itself against the frustum.
    /// </summary>
    public bool IsVisible(BoundingBox bbox)
    {
      foreach (var corner in bbox.GetCorners())
        if (IsVisible(corner))
          return true;
      return bbox.IsValid && IsVisible(bbox.Center);
    }

    public bool ZoomBoundingBox(BoundingBox box)
    {
      Changed();
      return m_info.DollyExtents(box, 1.1);
    }

    public bool ZoomExtents()
    {
      var doc = ParentView?.Document;
      if (doc == null)
        return false;
      var box = BoundingBox.Empty;
      foreach (var obj in doc.Objects)
        if (obj.Geometry != null)
          box.Union(obj.Geometry.GetBoundingBox(true));
      var e = new CalculateBoundingBoxEventArgs(new DisplayPipeline(this));
      DisplayPipeline.OnCalculateBoundingBoxZoomExtents(e);
      box.Union(e.BoundingBox);
      return box.IsValid && ZoomBoundingBox(box);
    }
  }
}
