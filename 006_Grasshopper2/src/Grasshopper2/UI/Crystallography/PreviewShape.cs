/*
 * Abstract base for shapes with a required valid bounding box, plus two helpers that build display
 * transforms from that box. CreateCameraTransform puts the camera's offset from the box centre
 * into the terms that shift X and Y with Z. Each offset is divided by the radius and clipped to
 * ±1; an X offset of 2 with radius 4 gives 0.5. CreateAngleTransform scales the box diagonal to
 * the target circle's diameter after the rotations and the perspective term.
 */
using System;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Crystallography
{
  public abstract class PreviewShape
  {
    #region Fields
    const double MaximumPerspective = 1;
    #endregion

    protected PreviewShape(BoundingBox bounds)
    {
      if (!bounds.IsValid)
        throw new ArgumentException("Bounds must be valid.");
      Bounds = bounds;
    }

    public BoundingBox Bounds { get; }

    public Transform CreateCameraTransform(Point3d camera, double radius)
    {
      var target = Bounds.Center;
      target.Z = camera.Z;
      double x = MaximumPerspective * ((target.X - camera.X) / radius);
      double y = MaximumPerspective * ((target.Y - camera.Y) / radius);

      var transform = Transform.Identity;
      transform.M02 = x.Clip(-MaximumPerspective, MaximumPerspective);
      transform.M12 = y.Clip(-MaximumPerspective, MaximumPerspective);
      return transform;
    }

    public Transform CreateAngleTransform(double angleXy, double angleYz, double perspective, CircleF target)
    {
      var camera = Transform.Identity;
      // A negative M32 makes the projective divisor depend on Z, which gives the perspective
      // effect.
      camera.M32 = -perspective;

      // For example, a circle of radius 50 and a diagonal of 10 give a scale factor of 10.
      double scaleFactor = 2 * target.Radius / Bounds.Diagonal.Length;

      var rotateXy = Transform.Rotation(angleXy, Vector3d.ZAxis, Point3d.Origin);
      var rotateYz = Transform.Rotation(angleYz, Vector3d.XAxis, Point3d.Origin);
      var scale = Transform.Scale(Point3d.Origin, scaleFactor);
      // The factors apply right to left: rotate about Z, then about X, then perspective, then
      // scale, then move to the circle's centre.
      return Transform.Translation(target.Centre.X, target.Centre.Y, 0)
           * scale
           * camera
           * rotateYz
           * rotateXy;
    }

    public virtual void Store(IWriter writer)
    {
      writer.BoundingBox("Bounds", Bounds);
    }

    protected PreviewShape(IReader reader)
    {
      Bounds = reader.BoundingBox("Bounds");
    }
  }
}
