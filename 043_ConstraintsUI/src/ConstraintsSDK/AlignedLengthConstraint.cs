/*
 * Wraps a native aligned-length constraint as a LengthConstraint that also carries a 2D alignment
 * vector, read and written through native calls on each access.
 */
using System;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    class AlignedLengthConstraint : LengthConstraint
    {
        /// <summary>
        /// Initializes an empty AlignedLengthConstraint
        /// </summary>
        public AlignedLengthConstraint()
          : base(UnsafeNativeMethods.CreateAlignedLengthConstraint())
        {
        }

        internal AlignedLengthConstraint(Constraints constraints, Guid id)
          : base(constraints, id)
        {
        }
        internal AlignedLengthConstraint(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Nothing is cached in managed code. Each get copies the vector out of the native
        /// constraint, and each set writes it straight back.
        /// </summary>
        public Vector2d AlignmentVector
        {
            get
            {
                // Starts as Unset, so if the native getter leaves v unwritten, the caller gets
                // Unset back.
                Vector2d v = Vector2d.Unset;
                UnsafeNativeMethods.AlignedLengthConstraintGetAlignmentVector(ConstPointer(), ref v);
                return v;
            }
            set
            {
                // The setter passes the non-const pointer, like the other setters in this SDK.
                UnsafeNativeMethods.AlignedLengthConstraintSetAlignmentVector(NonConstPointer(), ref value);
            }
        }
    }
}
