/*
 * Interpolates scattered scalar samples with a thin-plate scheme, either in full 3D world space or
 * in the parameter space of a plane. Each constructor fills exactly one of the two interpolators
 * and leaves the other null, and storage and evaluation branch on which one is set.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that has been created using scattered data interpolation.
    /// </summary>
    [GrasshopperIO.IoId("00000000-fd81-40d6-8f23-aafb5e133f82")]
    public class ScalarInterpolationField : ScalarField
    {
        /// <summary>
        /// Only the planar mode uses this; the 3D constructor sets it to WorldXY, but evaluation
        /// then ignores it.
        /// </summary>
        private readonly Plane _plane;
        private readonly Maths.ThinPlate2D _plate2d;
        private readonly Maths.ThinPlate3D _plate3d;

        ///<inheritdoc />
        public ScalarInterpolationField(Point3d[] points, double[] values)
        {
            _plane = Plane.WorldXY;
            _plate2d = null;
            _plate3d = new Maths.ThinPlate3D(points, values);
        }

        ///<inheritdoc />
        public ScalarInterpolationField(Plane plane, Point2d[] points, double[] values)
        {
            _plane = plane;
            _plate2d = new Maths.ThinPlate2D(points, values);
            _plate3d = null;
        }

        #region IO

        /// <inheritdoc />
        public override void Store(GrasshopperIO.IWriter writer)
        {
            writer.Plane(nameof(_plane), _plane);
            // Only the interpolator in use is written, under its own field name.
            if (_plate2d != null)
                writer.Storable(nameof(_plate2d), _plate2d);
            else
                writer.Storable(nameof(_plate3d), _plate3d);
        }

        /// <inheritdoc />
        public ScalarInterpolationField(GrasshopperIO.IReader reader)
        {
            _plane = reader.Plane(nameof(_plane));
            _plate2d = reader.Storable<Maths.ThinPlate2D>(nameof(_plate2d));
            _plate3d = reader.Storable<Maths.ThinPlate3D>(nameof(_plate3d));
        }

        #endregion

        /// <inheritdoc />
        public override string Name => _plate2d != null || _plate3d != null ? "Scalar Plate" : "Invalid Plate";

        /// <inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            if (_plate2d != null)
            {
                // Projecting to plane parameters discards the offset along the plane normal, so
                // every point on a line perpendicular to the plane gets the same value.
                _plane.ClosestParameter(point, out double u, out double v);
                return _plate2d.Interpolate(new Point2d(u, v));
            }
            else return _plate3d.Interpolate(point);
        }
    }
}
