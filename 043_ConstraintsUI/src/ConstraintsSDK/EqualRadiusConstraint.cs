/*
 * Wraps a native equal-radius constraint whose constrained objects sit in a native identifier
 * list. The class supplies the const and non-const list pointers, which a lazily created
 * ConstraintObjectIdentifierList uses to reach that list.
 */
using System;

using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    class EqualRadiusConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
    {
        /// <summary>
        /// Created on first access to IdentifierList and reused after that.
        /// </summary>
        ConstraintObjectIdentifierList identifierList;

        public EqualRadiusConstraint()
            : base(UnsafeNativeMethods.CreateEqualRadiusConstraint())
        {
        }

        internal EqualRadiusConstraint(Constraints constraints, Guid id) : base(constraints, id)
        {
        }
      
        internal EqualRadiusConstraint(IntPtr ptr) : base(ptr)
        {
        }
        /// <summary>
        /// Looked up from the constraint on every call rather than stored, so it follows the
        /// constraint's current native list.
        /// </summary>
        public IntPtr ListConstPtr()
        {
            return UnsafeNativeMethods.EqualRadiusConstraintGetIdentifierListConst(ConstPointer());
        }

        public IntPtr ListNonConstPtr()
        {
            return UnsafeNativeMethods.EqualRadiusConstraintGetIdentifierList(NonConstPointer());
        }

        /// <summary>
        /// The first get builds the list with this constraint as its provider; later gets return
        /// that same instance.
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
    }
}
