/*
 * Wraps a native parallel constraint whose subjects are a list of object identifiers. The list is
 * exposed through IConstraintObjectIdentifierListProvider so the shared list panel can add and
 * remove entries. Raw const and non-const pointers to the native list are also available to
 * callers.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class ParallelConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
    {
        private ConstraintObjectIdentifierList identifierList;

        public ParallelConstraint() : base(UnsafeNativeMethods.CreateParallelConstraint()) { }

        internal ParallelConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

        internal ParallelConstraint(IntPtr ptr) : base(ptr) { }

        public IntPtr ListConstPtr()
        {
            return UnsafeNativeMethods.ParallelConstraintGetIdentifierListConst(ConstPointer());
        }

        public IntPtr ListNonConstPtr()
        {
            return UnsafeNativeMethods.ParallelConstraintGetIdentifierList(NonConstPointer());
        }

        public ConstraintObjectIdentifierList IdentifierList
        {
            get
            {
                // Created on first access and cached, so every caller shares one wrapper bound to
                // this constraint.
                if (identifierList == null)
                    identifierList = new ConstraintObjectIdentifierList(this);
                return identifierList;
            }
        }

        public override ConstraintPanel UserInterfacePanel()
        {
            return new ParallelConstraintPanel();
        }
    }
}
