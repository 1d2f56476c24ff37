/*
 * Serves as an abstract base for preview shapes that own a valid bounding box, and builds the
 * transforms that map that box into a 2D view. CreateCameraTransform returns a shear that tilts
 * the shape according to how far its centre lies from a camera. CreateAngleTransform returns a
 * chain that rotates, adds perspective, scales and places the shape in a target circle. Bounds are
 * saved and loaded under a single key.
 */
using System;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Preview
{
    public abstract class PreviewShape
    {
        /// <summary>
        /// Caps the shear terms of the camera transform at ±1.
        /// </summary>
        private const double MaximumPerspective = 1.0;

        #region Factories

        protected PreviewShape(BoundingBox bounds)
        {
            // The constructor rejects an invalid box, so Bounds.Center and Bounds.Diagonal can be
            // used later.
            if (!bounds.IsValid)
                throw new ArgumentException("Bounds must be valid.");

            Bounds = bounds;
        }

        #endregion Factories

        public BoundingBox Bounds { get; }

        #region Transformation Methods

        public Transform CreateCameraTransform(Point3d camera, double radius)
        {
            var displacement = Bounds.Center;
            displacement.Z = camera.Z;

            // The offset is divided by radius. For example, a centre X of 10, a camera X of 5 and
            // a radius of 10 give a deltaX of 0.5.
            var deltaX = MaximumPerspective * ((displacement.X - camera.X) / radius);
            var deltaY = MaximumPerspective * ((displacement.Y - camera.Y) / radius);

            var transform = Transform.Identity;
            // M02 and M12 add Z times the delta to X and Y, so each point shears sideways in
            // proportion to its height.
            transform.M02 = deltaX.Clip(-MaximumPerspective, +MaximumPerspective);
            transform.M12 = deltaY.Clip(-MaximumPerspective, +MaximumPerspective);
            return transform;
        }

        public Transform CreateAngleTransform(
            double angleXy, double angleYz,
            double perspective, CircleF target)
        {
            var perspectiveTransform = Transform.Identity;
            // With M32 = -perspective, the homogeneous w becomes 1 - perspective·z, which gives
            // points at different depths different amounts of foreshortening.
            perspectiveTransform.M32 = -perspective;

            // The box diagonal is scaled to the circle's diameter. A radius of 50 and a diagonal
            // of 200 give a scale of 0.5.
            var scale = 2.0 * target.Radius / Bounds.Diagonal.Length;

            var xyTransform = Transform.Rotation(angleXy, Vector3d.ZAxis, Point3d.Origin);
            var yzTransform = Transform.Rotation(angleYz, Vector3d.XAxis, Point3d.Origin);
            var sclTransform = Transform.Scale(Point3d.Origin, scale);

            // The matrices apply from right to left: first a turn about Z, then about X, both
            // around the world origin, then perspective, then scale, then a move to the circle
            // centre in XY.
            return Transform.Translation(target.Centre.X, target.Centre.Y, 0.0)
                   * sclTransform
                   * perspectiveTransform
                   * yzTransform
                   * xyTransform;
        }

        #endregion Transformation Methods

        #region IStorable Members

        /// <summary>
        /// The method is virtual so that derived shapes can write more data alongside Bounds.
        /// </summary>
        public virtual void Store(IWriter writer)
        {
            writer.BoundingBox("Bounds", Bounds);
        }

        /// <summary>
        /// The method reads back the box under the same "Bounds" key that Store writes.
        /// </summary>
        protected PreviewShape(IReader reader)
        {
            Bounds = reader.BoundingBox("Bounds");
        }

        #endregion IStorable Members
    }
}
