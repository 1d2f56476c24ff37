/*
 * Captures a display pipeline's DPI scale and viewport camera once, so per-mesh drawing code can
 * ask for the viewing direction at a point and for world units per screen pixel there.
 */
using Grasshopper2.Data.Meta;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Display;

/// <summary>
/// Holds constant variables between all meshes drawn in a single shader blob
/// </summary>
internal struct ArrowContext
{
  internal readonly double DpiScale;
  internal readonly bool Perspective;
  internal readonly Point3d CameraLocation;
  internal readonly Vector3d CameraDirection;
  private double _unitsPerPixel;

  internal ArrowContext(DisplayPipeline pipeline)
  {
    var viewport = pipeline.Viewport;
    DpiScale = pipeline.DpiScale;
    Perspective = viewport.IsPerspectiveProjection;
    CameraLocation = viewport.CameraLocation;
    CameraDirection = viewport.CameraDirection;
    _unitsPerPixel = 0;
  }

  internal Vector3d ViewDirectionAt(Point3d point)
  {
    if (!Perspective)
      return CameraDirection;

    // In perspective the direction runs from the camera to the point and is not normalized, so its
    // length is the camera-to-point distance.
    return point - CameraLocation;
  }

  internal double UnitsPerPixelAt(DisplayPipeline pipeline, Point3d point)
  {
    // A parallel view has one scale everywhere, so the first positive value is kept and reused; a
    // result of 0 means the viewport gave no usable scale.
    if (!Perspective && _unitsPerPixel > 0)
      return _unitsPerPixel;

    if (!pipeline.Viewport.GetWorldToScreenScale(point, out var pixelsPerUnit))
      return 0;

    if (pixelsPerUnit <= 0)
      return 0;

    var unitsPerPixel = 1d / pixelsPerUnit;
    if (!Perspective)
      _unitsPerPixel = unitsPerPixel;

    return unitsPerPixel;
  }
}
