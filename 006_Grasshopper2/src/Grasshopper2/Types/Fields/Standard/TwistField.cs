/*
 * Rotates the vector of the first sub-field at each point about the axis vector of the second, by
 * the angle read from the third, all sampled at that same point.
 */
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that twists a vector field around an axis of rotation.
    /// </summary>
    [GrasshopperIO.IoId("00000000-6129-4ba3-a991-b16ecfedb29c")]
    public class TwistField : OperatorField
    {
        ///<inheritdoc />
        public TwistField(Field field, Field axis, Field angle) : base(false, field, axis, angle) { }

        #region IO

        /// <inheritdoc />
        public TwistField(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => FieldType.Vector;

        /// <inheritdoc />
        public override string Name => "Vector Rotation";

        /// <inheritdoc />
        public override double ScalarAt(Rhino.Geometry.Point3d point) => this[0].VectorAt(point).Length;

        /// <inheritdoc />
        public override Rhino.Geometry.Vector3d VectorAt(Rhino.Geometry.Point3d point)
        {
            var v = this[0].VectorAt(point);
            var axis = this[1].VectorAt(point);
            // A zero axis defines no rotation, so the input vector is returned unchanged.
            if (axis.IsZero)
                return v;

            var angle = this[2].ScalarAt(point);
            // v is a local struct copy, so rotating it leaves the sub-field untouched; the angle
            // is taken in radians, as RhinoCommon expects.
            v.Rotate(angle, axis);
            return v;
        }
    }
}
