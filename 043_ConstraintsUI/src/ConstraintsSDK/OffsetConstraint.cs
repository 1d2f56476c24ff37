/*
 * Wraps a native offset constraint that links two identified objects with an offset distance. The
 * two identifiers and the distance are read from or written to the native constraint on every
 * property access, with nothing cached in managed code.
 */
using System;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    class OffsetConstraint : SketchConstraint
    {
        public OffsetConstraint()
            : base(UnsafeNativeMethods.CreateOffsetConstraint())
        {
        }

        internal OffsetConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }

        internal OffsetConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Returns a new identifier each time, so edits to the returned value reach the constraint
        /// only when assigned back.
        /// </summary>
        public ConstraintObjectIdentifier IdentifierOne
        {
            get
            {
                // Guid.Empty and ComponentIndex.Unset are returned for any part the native getter
                // does not fill.
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.OffsetConstraintGetIdentifierOne(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.OffsetConstraintSetIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier IdentifierTwo
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.OffsetConstraintGetIdentifierTwo(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.OffsetConstraintSetIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        /// <summary>
        /// Plain pass-through to the native distance; no range or sign check happens here.
        /// </summary>
        public double OffsetDistance
        {
            get { return UnsafeNativeMethods.OffsetConstraintGetOffsetDistance(ConstPointer()); }
            set { UnsafeNativeMethods.OffsetConstraintSetOffsetDistance(NonConstPointer(), value); }
        }
    }
}
