/*
 * Wraps a native perpendicular constraint between two objects, each stored natively as a Guid plus
 * component index. The getters pass those two values by reference to the native call, starting
 * from Guid.Empty and ComponentIndex.Unset, then wrap them as a ConstraintObjectIdentifier; the
 * setters pass the object id and component index back. Nothing is cached on the managed side, so
 * every read goes to native code.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class PerpendicularConstraint : SketchConstraint
    {
        public PerpendicularConstraint() : base(UnsafeNativeMethods.CreatePerpendicularConstraint()) { }

        internal PerpendicularConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

        internal PerpendicularConstraint(IntPtr ptr) : base(ptr) { }

        public ConstraintObjectIdentifier IdentifierOne
        {
            get
            {
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.PerpendicularConstraintGetIdentifierOne(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.PerpendicularConstraintSetIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier IdentifierTwo
        {
            get
            {
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.PerpendicularConstraintGetIdentifierTwo(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.PerpendicularConstraintSetIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }        

        /// <summary>
        /// Each call builds a new panel.
        /// </summary>
        public override ConstraintPanel UserInterfacePanel()
        {
            return new PerpendicularConstraintPanel();
        }
    }
}
