/*
 * Wraps a native horizontal constraint that applies to a native list of identified objects. The
 * list pointers are fetched from the constraint on demand, and one ConstraintObjectIdentifierList
 * wrapper is created lazily to work on them.
 */
using System;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    class HorizontalConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
    {
        /// <summary>
        /// Cached list wrapper, null until IdentifierList is first read.
        /// </summary>
        ConstraintObjectIdentifierList identifierList;

        public HorizontalConstraint():base(UnsafeNativeMethods.CreateHorizontalConstraint())
        {
        }

        internal HorizontalConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }

        internal HorizontalConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Builds the list once with this constraint as provider; every later get returns the same
        /// instance.
        /// </summary>
        public ConstraintObjectIdentifierList IdentifierList
        {
            get
            {
                if (identifierList == null)
                    identifierList = new ConstraintObjectIdentifierList(this);
                return identifierList;
            }
        }

        public IntPtr ListConstPtr()
        {
            return UnsafeNativeMethods.HorizontalConstraintGetIdentifierListConst(ConstPointer());
        }

        /// <summary>
        /// Requires the non-const constraint pointer, unlike ListConstPtr.
        /// </summary>
        public IntPtr ListNonConstPtr()
        {
            return UnsafeNativeMethods.HorizontalConstraintGetIdentifierList(NonConstPointer()); 
        }
    }
}
