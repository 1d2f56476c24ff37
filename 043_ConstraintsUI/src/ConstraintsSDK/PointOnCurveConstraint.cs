/*
 * Wraps the native constraint that puts a point on a curve, plus a subclass that also holds a
 * curve parameter. The identifier properties and the parameter are read from and written to the
 * native constraint on every access. Only the subclass supplies its own editing panel.
 */
using System;

using Rhino.Commands;
using Rhino.Geometry;


namespace ConstraintsUI.ConstraintsSDK
{
    class PointOnCurveConstraint : SketchConstraint
    {
        public PointOnCurveConstraint()
            : base(UnsafeNativeMethods.CreatePointOnCurveConstraint())
        {
        }

        internal PointOnCurveConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }

        internal PointOnCurveConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Returns a new identifier built from native values each time; Guid.Empty and
        /// ComponentIndex.Unset remain for any part not written by the native call.
        /// </summary>
        public ConstraintObjectIdentifier PointIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.PointOnCurveConstraintGetPointIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.PointOnCurveConstraintSetPointIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        /// <summary>
        /// As with PointIdentifier, only assigning through the setter changes the native
        /// constraint.
        /// </summary>
        public ConstraintObjectIdentifier CurveIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.PointOnCurveConstraintGetCurveIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.PointOnCurveConstraintSetCurveIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
    }

    /// <summary>
    /// Its constructors pass the native object, constraints collection or pointer up through
    /// PointOnCurveConstraint, so the point and curve identifiers work on it unchanged.
    /// </summary>
    class PointAlongCurveConstraint : PointOnCurveConstraint
    {
        /// <summary>
        /// Initializes an empty PointAlogCurveConstraint 
        /// </summary>
        public PointAlongCurveConstraint()
            : base(UnsafeNativeMethods.CreatePointAlongCurveConstraint())
        {
        }

        internal PointAlongCurveConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }

        internal PointAlongCurveConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Passed to the native constraint as is. PointAlongCurveConstraintPanel edits it with a
        /// slider limited to 0 to 1, but this setter itself checks no range.
        /// </summary>
        public double LineParameter
        {
            get
            {
                return UnsafeNativeMethods.PointAlongCurveConstraintGetLineParameter(ConstPointer());
            }
            set
            {
                UnsafeNativeMethods.PointAlongCurveConstraintSetLineParameter(NonConstPointer(), value);
            }
        }

        /// <summary>
        /// Builds a new panel on each call; the panel later reads this constraint through its
        /// DataContext.
        /// </summary>
        public override ConstraintPanel UserInterfacePanel() => new PointAlongCurveConstraintPanel();
    }
}
