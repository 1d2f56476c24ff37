using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    partial class TernaryExpressionField
    {
        /// <summary>
        /// Sub-fields of Scalar type are sampled as numbers; any other type, including one that
        /// offers both, is sampled as a vector.
        /// </summary>
        object EvX(Point3d point) => this[0].Type == FieldType.Scalar ? (object)this[0].ScalarAt(point) : this[0].VectorAt(point);
        object EvY(Point3d point) => this[1].Type == FieldType.Scalar ? (object)this[1].ScalarAt(point) : this[1].VectorAt(point);
        object EvZ(Point3d point) => this[2].Type == FieldType.Scalar ? (object)this[2].ScalarAt(point) : this[2].VectorAt(point);

        ///<inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            var resolver = Expressions.Resolver.Empty.Append("x", EvX(point)).Append("y", EvY(point)).Append("z", EvZ(point));
            return UnaryExpressionField.ToDouble(_expression.Evaluate(resolver));
        }
        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            var resolver = Expressions.Resolver.Empty.Append("x", EvX(point)).Append("y", EvY(point)).Append("z", EvZ(point));
            return UnaryExpressionField.ToVector(_expression.Evaluate(resolver));
        }
    }

    partial class UnaryExpressionField
    {
        /// <summary>
        /// Collapses an expression result to a number: vectors give their length and points their
        /// distance from the origin, so a result of (3,4,0) yields 5; anything else yields NaN.
        /// </summary>
        internal static double ToDouble(object result)
        {
            switch (result)
            {
                case int i: return i;
                case double d: return d;
                case Vector3d v: return v.Length;
                case Point3d p: return p.DistanceTo(Point3d.Origin);
                default: return double.NaN;
            }
        }

        /// <summary>
        /// Numbers become a vector along Z, so 2.5 yields (0,0,2.5); unrecognised results yield
        /// Vector3d.Unset.
        /// </summary>
        internal static Vector3d ToVector(object result)
        {
            switch (result)
            {
                case Vector3d v: return v;
                case Point3d p: return new Vector3d(p);
                case int i: return new Vector3d(0, 0, i);
                case double d: return new Vector3d(0, 0, d);
                default: return Vector3d.Unset;
            }
        }

        object EvX(Point3d point) => this[0].Type == FieldType.Scalar ? (object)this[0].ScalarAt(point) : this[0].VectorAt(point);

        ///<inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            var resolver = Expressions.Resolver.Empty.Append("x", EvX(point));
            return ToDouble(_expression.Evaluate(resolver));
        }
        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            var resolver = Expressions.Resolver.Empty.Append("x", EvX(point));
            return ToVector(_expression.Evaluate(resolver));
        }
    }
}
