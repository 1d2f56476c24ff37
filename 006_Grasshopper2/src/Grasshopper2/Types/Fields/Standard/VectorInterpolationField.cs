/*
 * Interpolates scattered vector samples in 3D by running three independent thin-plate scalar
 * interpolators, one per component, over the same sample points, and recombining their outputs
 * into a vector at each query.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that has been created using scattered data interpolation.
    /// </summary>
    [GrasshopperIO.IoId("00000000-6253-4a84-856e-7129a15441fd")]
    public class VectorInterpolationField : VectorField
    {
        private readonly Maths.ThinPlate3D _x;
        private readonly Maths.ThinPlate3D _y;
        private readonly Maths.ThinPlate3D _z;

        ///<inheritdoc />
        public VectorInterpolationField(Point3d[] points, Vector3d[] values)
        {
            // The X, Y and Z components are split into separate arrays that pair with the points
            // by index.
            _x = new Maths.ThinPlate3D(points, values.Convert(v => v.X));
            _y = new Maths.ThinPlate3D(points, values.Convert(v => v.Y));
            _z = new Maths.ThinPlate3D(points, values.Convert(v => v.Z));
        }

        #region IO

        /// <inheritdoc />
        public override void Store(GrasshopperIO.IWriter writer)
        {
            // Each component interpolator is stored under its own field name and read back by the
            // same names.
            writer.Storable(nameof(_x), _x);
            writer.Storable(nameof(_y), _y);
            writer.Storable(nameof(_z), _z);
        }

        /// <inheritdoc />
        public VectorInterpolationField(GrasshopperIO.IReader reader)
        {
            _x = reader.Storable<Maths.ThinPlate3D>(nameof(_x));
            _y = reader.Storable<Maths.ThinPlate3D>(nameof(_y));
            _z = reader.Storable<Maths.ThinPlate3D>(nameof(_z));
        }

        #endregion

        /// <inheritdoc />
        public override string Name => "Vector Plate";

        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            // Components are interpolated separately and recombined without normalising, so the
            // result's length is whatever the three interpolants give.
            var x = _x.Interpolate(point);
            var y = _y.Interpolate(point);
            var z = _z.Interpolate(point);
            return new Vector3d(x, y, z);
        }
    }
}
