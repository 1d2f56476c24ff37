/*
 * Wraps a native constraint that ties the lengths of two objects by a ratio. Each identifier is
 * read by passing a Guid and a component index by reference to a native getter, which fills them
 * in before they are combined into a ConstraintObjectIdentifier. Setters hand the object id and
 * component index back the same way. The ratio is a double stored natively.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class LengthRatioConstraint : SketchConstraint
    {
        public LengthRatioConstraint() : base(UnsafeNativeMethods.CreateLengthRatioConstraint()) { }

        internal LengthRatioConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

        internal LengthRatioConstraint(IntPtr ptr) : base(ptr) { }

        public ConstraintObjectIdentifier IdentifierOne
        {
            get
            {
                // These start as Guid.Empty and ComponentIndex.Unset and are then filled in by the
                // native call.
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.LengthRatioConstraintGetIdentifierOne(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.LengthRatioConstraintSetIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier IdentifierTwo
        {
            get
            {
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.LengthRatioConstraintGetIdentifierTwo(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.LengthRatioConstraintSetIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        /// <summary>
        /// Read through the const pointer and written through the non-const one; nothing is cached
        /// on the managed side.
        /// </summary>
        public double Ratio
        {
            get => UnsafeNativeMethods.LengthRatioConstraintGetLengthRatio(ConstPointer());
            set => UnsafeNativeMethods.LengthRatioConstraintSetLengthRatio(NonConstPointer(), value);
        }        
        
    public override ConstraintPanel UserInterfacePanel()
        {
            return new LengthRatioConstraintPanel();
        }
    }
}
