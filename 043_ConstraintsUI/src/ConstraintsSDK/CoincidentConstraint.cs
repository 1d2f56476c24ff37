/*
 * Wraps a native coincident constraint between two constrained objects. Each identifier property
 * is rebuilt from an object id and component index pair fetched from native memory, and each set
 * pushes that pair back to the native constraint.
 */
using System;

using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    class CoincidentConstraint : SketchConstraint
    {
        public CoincidentConstraint()
            : base(UnsafeNativeMethods.CreateCoincidentConstraint())
        {
        }

        internal CoincidentConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }

        internal CoincidentConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Each get returns a fresh ConstraintObjectIdentifier. Changing the returned value does
        /// not alter the constraint until it is assigned back through the setter.
        /// </summary>
        public ConstraintObjectIdentifier IdentifierOne
        {
            get
            {
                // Guid.Empty and ComponentIndex.Unset are what the caller sees for any part the
                // native call does not fill in.
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.CoincidentConstraintGetIdentifierOne(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.CoincidentConstraintSetIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier IdentifierTwo
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.CoincidentConstraintGetIdentifierTwo(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.CoincidentConstraintSetIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

    }
}
