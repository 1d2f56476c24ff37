/*
 * Wraps another field and replaces each scalar, and each vector component, by its sign: -1, 0 or
 * 1, with NaN kept as NaN.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
    [IoId("00000000-f283-4ba5-bd48-4e96237cd122")]
    public class SignField : DerivedField
    {
        public SignField(Field underlying) : base(underlying)
        {

        }

        public SignField(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// The field type comes from the underlying field, because taking signs keeps scalars as
        /// scalars and vectors as vectors.
        /// </summary>
        public override FieldType Type => Underlying.Type;
        public override string Name => "Sign(" + Underlying.Name + ")";

        public override double ScalarAt(Point3d point)
        {
            // Math.Sign gives -1, 0 or 1 and throws on NaN, so NaN is passed through.
            return SignOf(Underlying.ScalarAt(point));
        }

        private static double SignOf(double value)
        {
            return double.IsNaN(value) ? double.NaN : Math.Sign(value);
        }

        /// <summary>
        /// Each component is signed separately, so (3, -0.5, 0) becomes (1, -1, 0).
        /// </summary>
        public override Vector3d VectorAt(Point3d point)
        {
            Vector3d v = Underlying.VectorAt(point);

            return new Vector3d(SignOf(v.X), SignOf(v.Y), SignOf(v.Z));
        }
    }
}
