/*
 * Linearly blends two sub-fields by a third: t=0 gives the first, t=1 the second, and t=0.25
 * between 2 and 6 gives 3.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
    partial class TransitionField
    {
        /// <inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            // t is not clamped, so values outside 0..1 extrapolate.
            double t = this[0].ScalarAt(point);
            double f0 = this[1].ScalarAt(point);
            double f1 = this[2].ScalarAt(point);

            return (1.0 - t) * f0 + t * f1;
        }

        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            double t = this[0].ScalarAt(point);
            Vector3d v0 = this[1].VectorAt(point);
            Vector3d v1 = this[2].VectorAt(point);

            return (1.0 - t) * v0 + t * v1;
        }
    }
}
