/*
 * Samples the single sub-field in the requested form, applies the stored unary operator through
 * Arithmetic.Apply and casts the boxed result back to that same form.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
    partial class UnaryArithmeticField
    {
        /// <inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            double x = this[0].ScalarAt(point);
            return (double)Arithmetic.Apply(_operator, x);
        }

        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            Vector3d v = this[0].VectorAt(point);
            return (Vector3d)Arithmetic.Apply(_operator, v);
        }
    }
}
