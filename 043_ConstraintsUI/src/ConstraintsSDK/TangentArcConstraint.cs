/*
 * Wraps a native tangency constraint that holds four values: two object identifiers and two
 * tangency parameters, named for the arc and for the arc-or-line. Identifiers pass through native
 * calls as a Guid plus component index, and the parameters are doubles; none of these are held on
 * the managed side, so each read and write goes straight to native code.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class TangentArcConstraint : SketchConstraint
    {
        public TangentArcConstraint() : base(UnsafeNativeMethods.CreateTangentArcConstraint()) { }

        internal TangentArcConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

        internal TangentArcConstraint(IntPtr ptr) : base(ptr) { }

        public ConstraintObjectIdentifier ArcOrLineIdenfitier
        {
            get
            {
                // These start as Guid.Empty and ComponentIndex.Unset until the native getter fills
                // them in.
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.TangentArcConstraintGetArcOrLineIdentifier(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.TangentArcConstraintSetArcOrLineIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        
        public double ArcTangencyParameter
        {
            get => UnsafeNativeMethods.TangentArcConstraintGetArcTangencyParameter(ConstPointer());
            set => UnsafeNativeMethods.TangentArcConstraintSetArcTangencyParameter(NonConstPointer(), value);
        }

        public ConstraintObjectIdentifier ArcIdentifier
        {
            get
            {
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.TangentArcConstraintGetArcIdentifier(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.TangentArcConstraintSetArcIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        
        public double ArcOrLineTangencyParameter
        {
            get => UnsafeNativeMethods.TangentArcConstraintGetArcOrLineTangencyParameter(ConstPointer());
            set => UnsafeNativeMethods.TangentArcConstraintSetArcOrLineTangencyParameter(NonConstPointer(), value);
        }        

        /// <summary>
        /// Each call builds a new panel, which shows only the two object names.
        /// </summary>
        public override ConstraintPanel UserInterfacePanel()
        {
            return new TangentArcConstraintPanel();
        }
    }
}
