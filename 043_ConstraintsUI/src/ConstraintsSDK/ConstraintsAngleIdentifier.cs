/*
 * Wraps the native angle identifiers that name the geometry an angle constraint uses, with one
 * subclass each for two lines, an arc and three points. An identifier is built either from a raw
 * native pointer or as a view of an AngleConstraint, whose identifier pointer is looked up again
 * on each const access. The two factory methods read the native type id and pick the matching
 * subclass, falling back to the base class for an id they do not know. Duplicating cuts a view
 * loose from its constraint.
 */
using System;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// Base wrapper that only adds the type ids; subclasses add the accessors for the geometry they
    /// name.
    /// </summary>
    class ConstraintsAngleIdentifier : Rhino.Runtime.CommonObject
    {
        /// <summary>
        /// Compared against the result of AngleIdentifierTypeId to choose the subclass in FromPtr
        /// and FromAngleConstraint.
        /// </summary>
        public static readonly Guid LineAngleIdentifierTypeId = new Guid("CE435A7B-F3C4-4A2F-8E88-2B7A371C0E48");
        public static readonly Guid ArcAngleIdentifierTypeId = new Guid("D1A9D3B1-3CC0-4754-BD85-26A0828B9EA8");
        public static readonly Guid ThreePointAngleIdentifierTypeId = new Guid("2BCAA222-5CDE-4678-9B75-71E0CC613BA7");

        /// <summary>
        /// Const view: the constraint is kept as parent with index -1 and no pointer is stored, so
        /// reads go through _InternalGetConstPointer to the constraint's current identifier.
        /// </summary>
        internal ConstraintsAngleIdentifier(AngleConstraint angleConstraint)
        {
            ConstructConstObject(angleConstraint, -1);
        }

        /// <summary>
        /// Wraps the given native pointer directly as a non-const object; the public subclass
        /// constructors pass a freshly created native identifier here.
        /// </summary>
        internal ConstraintsAngleIdentifier(IntPtr ptr)
        {
            ConstructNonConstObject(ptr);
        }

        /// <summary>
        /// Returns a native copy flagged for memory pressure. Clearing m__parent cuts the link to
        /// the AngleConstraint, so later reads no longer resolve through it.
        /// </summary>
        internal override IntPtr _InternalDuplicate(out bool applymempressure)
        {
            applymempressure = true;
            var ptr = UnsafeNativeMethods.DuplicateAngleIdentifier(ConstPointer());
            m__parent = null;
            return ptr;
        }

        /// <summary>
        /// Fetched anew from the parent constraint each time, so it follows that constraint's
        /// current identifier; without an AngleConstraint parent it yields IntPtr.Zero.
        /// </summary>
        internal override IntPtr _InternalGetConstPointer()
        {
            var angleConstraint = m__parent as AngleConstraint;
            if (angleConstraint != null)
                return UnsafeNativeMethods.AngleConstraintGetIdentifier(angleConstraint.ConstPointer());
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns null for a zero pointer or an empty type id. For example, an id equal to
        /// ArcAngleIdentifierTypeId yields a ConstraintsArcAngleIdentifier, and any other non-empty
        /// unknown id yields the plain base wrapper; in every case ptr itself is wrapped as
        /// non-const.
        /// </summary>
        internal static ConstraintsAngleIdentifier FromPtr(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            var id = UnsafeNativeMethods.AngleIdentifierTypeId(ptr);
            if (id == Guid.Empty)
                return null;
            if (id == LineAngleIdentifierTypeId)
                return new ConstraintsLineAngleIdentifier(ptr);
            if (id == ArcAngleIdentifierTypeId)
                return new ConstraintsArcAngleIdentifier(ptr);
            if (id == ThreePointAngleIdentifierTypeId)
                return new ConstraintsThreePointAngleIdentifier(ptr);
            return new ConstraintsAngleIdentifier(ptr);
        }

        /// <summary>
        /// Uses the same type dispatch as FromPtr, but the identifier pointer is only read for its
        /// type id. The returned wrapper is a view built on the constraint, so it does not hold
        /// that pointer.
        /// </summary>
        internal static ConstraintsAngleIdentifier FromAngleConstraint(AngleConstraint constraint)
        {
            var identifierPtr = UnsafeNativeMethods.AngleConstraintGetIdentifier(constraint.ConstPointer());
            if (identifierPtr == IntPtr.Zero)
                return null;
            var id = UnsafeNativeMethods.AngleIdentifierTypeId(identifierPtr);
            if (id == Guid.Empty)
                return null;
            if (id == LineAngleIdentifierTypeId)
                return new ConstraintsLineAngleIdentifier(constraint);
            if (id == ArcAngleIdentifierTypeId)
                return new ConstraintsArcAngleIdentifier(constraint);
            if (id == ThreePointAngleIdentifierTypeId)
                return new ConstraintsThreePointAngleIdentifier(constraint);
            return new ConstraintsAngleIdentifier(constraint);
        }
    }
    /// <summary>
    /// Identifies an angle between two lines, each given as an object id plus component index.
    /// </summary>
    class ConstraintsLineAngleIdentifier : ConstraintsAngleIdentifier
    {
        /// <summary>
        /// Initializes an empty ConstraintsLineAngleIdentifier
        /// </summary>
        public ConstraintsLineAngleIdentifier()
          : base(UnsafeNativeMethods.CreateLineAngleIdentifier())
        {
        }

        internal ConstraintsLineAngleIdentifier(AngleConstraint constraint) : base(constraint)
        {
        }

        internal ConstraintsLineAngleIdentifier(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Each get builds a new identifier from values copied out of native memory. The starting
        /// Guid.Empty and ComponentIndex.Unset remain if the native call does not write them.
        /// </summary>
        public ConstraintObjectIdentifier LineOneIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.LineAngleIdentifierGetLineOneIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.LineAngleIdentifierSetLineOneIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier LineTwoIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.LineAngleIdentifierGetLineTwoIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.LineAngleIdentifierSetLineTwoIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex); ;
            }
        }
    }
    /// <summary>
    /// Identifies an angle by a single arc, held as one object id plus component index.
    /// </summary>
    class ConstraintsArcAngleIdentifier : ConstraintsAngleIdentifier
    {
        /// <summary>
        /// Initializes an empty ConstraintsArcAngleIdentifier
        /// </summary>
        public ConstraintsArcAngleIdentifier()
          : base(UnsafeNativeMethods.CreateArcAngleIdentifier())
        {
        }

        internal ConstraintsArcAngleIdentifier(AngleConstraint constraint) : base(constraint)
        {
        }

        internal ConstraintsArcAngleIdentifier(IntPtr ptr) : base(ptr)
        {
        }

        public ConstraintObjectIdentifier ArcIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.ArcAngleIdentifierGetArcIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.ArcAngleIdentifierSetArcIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
    }
    /// <summary>
    /// Identifies an angle by three point identifiers: start, center and end.
    /// </summary>
    class ConstraintsThreePointAngleIdentifier : ConstraintsAngleIdentifier
    {
        /// <summary>
        /// Initializes an empty ConstraintsThreePointAngleIdentifier
        /// </summary>
        public ConstraintsThreePointAngleIdentifier()
          : base(UnsafeNativeMethods.CreateThreePointAngleIdentifier())
        {
        }

        internal ConstraintsThreePointAngleIdentifier(AngleConstraint constraint) : base(constraint)
        {
        }

        internal ConstraintsThreePointAngleIdentifier(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Each point identifier is a new value per get, so a modified copy must be assigned back
        /// to take effect.
        /// </summary>
        public ConstraintObjectIdentifier StartPointIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.ThreePointAngleIdentifierGetStartPointIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.ThreePointAngleIdentifierSetStartPointIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex); ;
            }
        }

        public ConstraintObjectIdentifier CenterPointIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.ThreePointAngleIdentifierGetCenterPointIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.ThreePointAngleIdentifierSetCenterPointIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }

        public ConstraintObjectIdentifier EndPointIdentifier
        {
            get
            {
                var objId = Guid.Empty;
                var comp = ComponentIndex.Unset;
                UnsafeNativeMethods.ThreePointAngleIdentifierGetEndPointIdentifier(ConstPointer(), ref objId, ref comp);
                return new ConstraintObjectIdentifier(objId, comp);
            }
            set
            {
                UnsafeNativeMethods.ThreePointAngleIdentifierSetEndPointIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
    }
}
