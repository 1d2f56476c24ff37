/*
 * A sketch constraint that ties together two angles, each defined by a pair of object identifiers,
 * four identifiers in all. Each property reads or writes one of the four slots on the native
 * constraint, and EqualAngleConstraintPanel displays them.
 */
using System;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// Constraint that forces two pairs of points defining two segments to
    /// have the same angle.
    /// </summary>
    internal class EqualAngleConstraint : SketchConstraint
    {
        /// <summary>
        /// Creates a new native equal-angle constraint and passes its pointer to the base class.
        /// </summary>
        public EqualAngleConstraint() : base(UnsafeNativeMethods.CreateEqualAngleConstraint()) { }
        /// <summary>
        /// Refers to the constraint with this id inside an existing container.
        /// Constraints.ConstraintFromConstPtr uses this form when the native type id equals
        /// EqualAngleConstraintId.
        /// </summary>
        internal EqualAngleConstraint(Constraints constraints, Guid id) : base(constraints, id) { }
        internal EqualAngleConstraint(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// The getter starts from Guid.Empty and ComponentIndex.Unset, and the native call
        /// overwrites them through ref. If the native side leaves them alone, the getter returns an
        /// identifier built from those defaults.
        /// </summary>
        public ConstraintObjectIdentifier AngleOneIdentifierOne
        {
            get
            {
                Guid uuid = Guid.Empty;
                Rhino.Geometry.ComponentIndex cIndex = Rhino.Geometry.ComponentIndex.Unset;
                UnsafeNativeMethods.EqualAngleConstraintGetAngleOneIdentifierOne(ConstPointer(), ref uuid, ref cIndex);
                return new ConstraintObjectIdentifier(uuid, cIndex);
            }
            set
            {
                // The setter passes the object id by value and the component index by ref, taken
                // from the setter's value parameter, and writes them through the non-const
                // pointer.
                UnsafeNativeMethods.EqualAngleConstraintSetAngleOneIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        public ConstraintObjectIdentifier AngleOneIdentifierTwo
        {
            get
            {
                Guid uuid = Guid.Empty;
                Rhino.Geometry.ComponentIndex cIndex = Rhino.Geometry.ComponentIndex.Unset;
                UnsafeNativeMethods.EqualAngleConstraintGetAngleOneIdentifierTwo(ConstPointer(), ref uuid, ref cIndex);
                return new ConstraintObjectIdentifier(uuid, cIndex);
            }
            set
            {
                UnsafeNativeMethods.EqualAngleConstraintSetAngleOneIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        public ConstraintObjectIdentifier AngleTwoIdentifierOne
        {
            get
            {
                Guid uuid = Guid.Empty;
                Rhino.Geometry.ComponentIndex cIndex = Rhino.Geometry.ComponentIndex.Unset;
                UnsafeNativeMethods.EqualAngleConstraintGetAngleTwoIdentifierOne(ConstPointer(), ref uuid, ref cIndex);
                return new ConstraintObjectIdentifier(uuid, cIndex);
            }
            set
            {
                UnsafeNativeMethods.EqualAngleConstraintSetAngleTwoIdentifierOne(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        public ConstraintObjectIdentifier AngleTwoIdentifierTwo
        {
            get
            {
                Guid uuid = Guid.Empty;
                Rhino.Geometry.ComponentIndex cIndex = Rhino.Geometry.ComponentIndex.Unset;
                UnsafeNativeMethods.EqualAngleConstraintGetAngleTwoIdentifierTwo(ConstPointer(), ref uuid, ref cIndex);
                return new ConstraintObjectIdentifier(uuid, cIndex);
            }
            set
            {
                UnsafeNativeMethods.EqualAngleConstraintSetAngleTwoIdentifierTwo(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        /// <summary>
        /// Each call returns a new panel that is not yet linked to this constraint.
        /// EqualAngleConstraintPanel.RefreshPanel locates the constraint through its DataContext
        /// instead.
        /// </summary>
        public override ConstraintPanel UserInterfacePanel()
        {
            return new EqualAngleConstraintPanel();
        }
    }
}
