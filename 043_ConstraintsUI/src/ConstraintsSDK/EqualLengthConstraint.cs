/*
 * A sketch constraint whose identifiers sit in a native list of any length. It serves as its own
 * IConstraintObjectIdentifierListProvider, so IdentifierList reads and writes that native list
 * through this object's pointers.
 */
using System;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class EqualLengthConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
    {
        public EqualLengthConstraint() : base(UnsafeNativeMethods.CreateEqualLengthConstraint()) { }
        internal EqualLengthConstraint(Constraints constraints, Guid id) : base(constraints, id) { }
        internal EqualLengthConstraint(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// ConstraintObjectIdentifierList calls this for Count and TryGet.
        /// </summary>
        public IntPtr ListConstPtr()
        {
            return UnsafeNativeMethods.GetEqualLengthIdentifierListConst(ConstPointer());
        }

        /// <summary>
        /// ConstraintObjectIdentifierList calls this for Add and Remove.
        /// </summary>
        public IntPtr ListNonConstPtr()
        {
            return UnsafeNativeMethods.GetEqualLengthIdentifierListConst(NonConstPointer());
        }

        /// <summary>
        /// Created on first access and then reused. The wrapper holds only this provider and
        /// queries the native list on every call, so it shows the current contents.
        /// </summary>
        private ConstraintObjectIdentifierList identifierList = null;

        public ConstraintObjectIdentifierList IdentifierList
        {
            get
            {
                if (identifierList == null)
                {
                    identifierList = new ConstraintObjectIdentifierList(this);
                }
                return identifierList;
            }
        }
        /// <summary>
        /// Each call returns a new EqualLengthConstraintPanel.
        /// </summary>
        public override ConstraintPanel UserInterfacePanel()
        {
            return new EqualLengthConstraintPanel();
        }
    }
}
