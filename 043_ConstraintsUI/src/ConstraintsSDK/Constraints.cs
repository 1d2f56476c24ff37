using System;
using System.Collections.Generic;
using System.Collections;

using Rhino.Runtime.InteropWrappers;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// Container for all of the Constraint objects used in an SDF.
    /// </summary>
    internal class Constraints : Rhino.Runtime.CommonObject, IEnumerable<Constraint>
    {
        /// <summary>
        /// Wraps a native pointer as the most specific managed type: sketch constraint sets become
        /// SketchConstraints, all others the base class. A zero pointer yields null.
        /// </summary>
        internal static Constraints CreateNonConst(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            if (UnsafeNativeMethods.ConstraintsTypeId(ptr) == SketchConstraintsTypeId)
                return new SketchConstraints(ptr);
            return new Constraints(ptr);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ConstraintsUI.ConstraintsSDK.Constraints" /> (constraint) class connected to a sketch plane. You must use sketch plane .
        /// </summary>
        /// <param name="obj"></param>
        internal Constraints(SketchPlaneObject obj)
        {
            // Built this way the object has no pointer of its own; every access resolves through
            // the parent sketch plane in _InternalGetConstPointer.
            ConstructConstObject(obj, -1);
        }
        protected Constraints(IntPtr ptr)
        {
            // Memory pressure is applied only for objects that wrap a pointer directly, not for
            // those reached through a sketch plane.
            ConstructNonConstObject(ptr);
            ApplyMemoryPressure();
        }

        /// <summary>
        /// Type identifier of the type of Constraints
        /// </summary>
        public Guid TypeId
        {
            get { return UnsafeNativeMethods.ConstraintsTypeId(ConstPointer()); }
        }

        /// <summary>
        /// Type name of the type of Constraints
        /// </summary>
        public string TypeName
        {
            get
            {
                // The wrapper is disposed when the getter returns, so the text must be copied out
                // with ToString inside the using block.
                using (var sh = new StringWrapper())
                {
                    IntPtr ptr = sh.NonConstPointer;
                    UnsafeNativeMethods.ConstraintsTypeName(ConstPointer(), ptr);
                    return sh.ToString();
                }
            }
        }

        /// <summary>
        /// Unique identifier of the constraints instance
        /// </summary>
        public Guid Id
        {
            get
            {
                return UnsafeNativeMethods.ConstraintsId(ConstPointer());
            }
        }

        /// <summary>
        /// Name of this Constraint.
        /// </summary>
        public string Name
        {
            get
            {
                // Unlike TypeName, this wrapper is not disposed here and is left for the garbage
                // collector.
                StringWrapper sh = new StringWrapper();
                IntPtr ptr = sh.NonConstPointer;
                UnsafeNativeMethods.ConstraintsGetName(ConstPointer(), ptr);
                return sh.ToString();
            }
            set
            {
                StringWrapper sh = new StringWrapper(value);
                IntPtr ptr = sh.NonConstPointer;
                UnsafeNativeMethods.ConstraintsSetName(NonConstPointer(), ptr);
            }
        }

        public System.Drawing.Bitmap GetIcon(System.Drawing.Size size)
        {
            IntPtr hDib = UnsafeNativeMethods.ConstraintsGetIcon(ConstPointer(), size.Width, size.Height);
            if (hDib != IntPtr.Zero)
            {
                // The icon bitmap is converted as top-down rows; a zero handle from native code
                // gives null instead of an empty bitmap.
                bool topdown = true;
                return Rhino.Runtime.InteropWrappers.RhinoDib.ToBitmap(hDib, topdown);
            }
            return null;
        }

        public Guid[] AdditionalObjects
        {
            get
            {
                SimpleArrayGuid idSet = new SimpleArrayGuid();
                UnsafeNativeMethods.ConstraintsGetAdditionalObjects(ConstPointer(), idSet.NonConstPointer());
                return idSet.ToArray();
            }
        }
        public void AddAddtionalObject(Guid objectId)
        {
            UnsafeNativeMethods.ConstraintsAddAdditionalObject(NonConstPointer(), objectId);
        }
        public bool RemoveAdditionalObject(Guid objectId)
        {
            return UnsafeNativeMethods.ConstraintsRemoveAdditionalObject(NonConstPointer(), objectId);
        }
        public bool HasAdditionalObject(Guid objectId)
        {
            return UnsafeNativeMethods.ConstraintsHasAdditionalObject(ConstPointer(), objectId);
        }

        /// <summary>
        /// Runtime serial number of the document that this SketchPlane
        /// object is associated with.
        /// </summary>
        public uint DocSerialNumber
        {
            get
            {
                return UnsafeNativeMethods.ConstraintsDocSerialNumber(ConstPointer());
            }
        }

        /// <summary>
        /// Retrieves the Constraint with the given id, or null if it is not found.
        /// </summary>
        public Constraint FromId(Guid id)
        {
            // Linear search that builds a new wrapper for every constraint it passes, so the cost
            // grows with the size of the set.
            foreach (Constraint constraint in this)
            {
                if (constraint.Id == id)
                    return constraint;
            }
            return null;
        }

        /// <summary>
        /// Takes the given constraint and copies it into the internal list of
        /// constraints. The copy function used here is the shallow version of
        /// the copy-constructor return value. WARNING: Changing internal values
        /// or data in the constraint that is passed to this function after the
        /// call DOES NOT change the contents of the internal constraint. The
        /// value of this internal constraint will not change until a call is
        /// made to Replace()
        /// </summary>
        /// <param name="constraint"></param>
        public void Add(Constraint constraint)
        {
            UnsafeNativeMethods.ConstraintsAddConstraint(NonConstPointer(), constraint.ConstPointer());
        }

        /// <summary>
        /// Attempts to find a constraint in the list that matches the given id
        /// and remove it
        /// </summary>
        /// <param name="constraintId"></param>
        /// <returns>true on success</returns>
        public bool Remove(Guid constraintId)
        {
            return UnsafeNativeMethods.ConstraintsRemoveConstraint(NonConstPointer(), constraintId);
        }

        /// <summary>
        /// Replaces a specific constraint within the set, does a shallow copy
        /// of the values to the internal constraint with the same id as
        /// constraint. Returns false if no constraint with the id of constraint
        /// is in the set of constraints.
        /// </summary>
        /// <param name="constraint"></param>
        public bool ReplaceConstraint(Constraint constraint)
        {
            return UnsafeNativeMethods.ConstraintsReplaceConstraint(NonConstPointer(), constraint.ConstPointer());
        }

        /// <summary>
        /// Number of constraints in this container.
        /// </summary>
        public int Count
        {
            get { return UnsafeNativeMethods.CountConstraints(ConstPointer()); }
        }

        public IEnumerator<Constraint> GetEnumerator()
        {
            // The count is taken once before the loop; changing the set while enumerating can
            // leave later indices pointing at different constraints or at nothing.
            int count = UnsafeNativeMethods.CountConstraints(ConstPointer());
            for (int i = 0; i < count; i++)
            {
                IntPtr ptr = UnsafeNativeMethods.ConstraintsConstraintAtIndex(ConstPointer(), i);
                // Null pointers and unrecognized wrappers are skipped, so fewer items than Count
                // may be yielded.
                if (ptr != IntPtr.Zero)
                {
                    // The wrapper keeps this container and the id rather than the pointer, so it
                    // stays usable after the native list is reordered.
                    Constraint constraint = ConstraintFromConstPtr(ptr);
                    if (constraint != null)
                        yield return constraint;
                }
            }
        }

        /// <summary>
        /// Finds a constraint in the constraint list with the matching id.
        /// Returns the index of the constraint in the list of -1 if there
        /// is no matching constraint.
        /// </summary>
        /// <param name="constraintId"></param>
        /// <returns></returns>
        public int IndexOfConstraint(Guid constraintId)
        {
            return UnsafeNativeMethods.ConstraintsIndexOfConstraint(ConstPointer(), constraintId);
        }

        /// <summary>
        /// This is used to move the position of a given internal constraint.
        /// This may not be super useful for users of this object since the
        /// order of the constraints does not matter for solving. One use case
        /// that could make sense is to move the creation constraint of an
        /// object (the constraint that brought about the initial state of the
        /// object being constrainted) to the end of the list so that it is
        /// least likely to be used to resolve differences.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public bool SwapPositions(int first, int second)
        {
            return UnsafeNativeMethods.ConstraintsSwapPositions(NonConstPointer(), first, second);
        }

        /// <summary>
        /// Searches the internal list of Constraint objects to find one that is
        /// equivalent to constraint, but doesn't require that it be the same instance
        /// in memory. Comparison is made using Constraint.Compare(a,b,true,true) overload.
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        public bool EquivalentConstraintInSet(Constraint constraint)
        {
            return UnsafeNativeMethods.ConstraintsEquivalentConstraintInSet(ConstPointer(), constraint.ConstPointer());
        }

        internal Constraint ConstraintFromConstPtr(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            // The type id picks the managed subclass; any type id not listed falls through to a
            // plain Constraint instead of failing.
            Guid typeId = UnsafeNativeMethods.ConstraintTypeId(ptr);
            Guid id = UnsafeNativeMethods.ConstraintId(ptr);

            // Each new constraint type needs a branch here, or it will surface only as a base
            // Constraint.
            if (typeId == Constraint.LengthConstraintId) return new LengthConstraint(this, id);
            if (typeId == Constraint.AngleConstraintId) return new AngleConstraint(this, id);
            if (typeId == Constraint.AnchorConstraintId) return new AnchorConstraint(this, id);
            if (typeId == Constraint.EqualLengthConstraintId) return new EqualLengthConstraint(this, id);
            if (typeId == Constraint.EqualAngleConstraintId) return new EqualAngleConstraint(this, id);
            if (typeId == Constraint.TangentArcConstraintId) return new TangentArcConstraint(this, id);
            if (typeId == Constraint.CollinearConstraintId) return new CollinearConstraint(this, id);
            if (typeId == Constraint.LengthRatioConstraintId) return new LengthRatioConstraint(this, id);
            if (typeId == Constraint.ParallelConstraintId) return new ParallelConstraint(this, id);
            if (typeId == Constraint.PerpendicularConstraintId) return new PerpendicularConstraint(this, id);
            if (typeId == Constraint.OnLineConstraintId) return new OnLineConstraint(this, id);
            if (typeId == Constraint.VerticalConstraintId) return new VerticalConstraint(this, id);
            if (typeId == Constraint.HorizontalConstraintId) return new HorizontalConstraint(this, id);
            if (typeId == Constraint.CoincidentConstraintId) return new CoincidentConstraint(this, id);
            if (typeId == Constraint.PointOnCurveConstraintId) return new PointOnCurveConstraint(this, id);
            if (typeId == Constraint.PointAlongCurveConstraintId) return new PointAlongCurveConstraint(this, id);
            if (typeId == Constraint.EqualRadiusConstraintId) return new EqualRadiusConstraint(this, id);
            if (typeId == Constraint.RadiusConstraintId) return new RadiusConstraint(this, id);
            if (typeId == Constraint.OffsetConstraintId) return new OffsetConstraint(this, id);
            if (typeId == Constraint.AlignedLengthConstraintId) return new AlignedLengthConstraint(this, id);

            return new Constraint(this, id);
        }

        public Constraints DuplicateConstraints()
        {
            // The duplicate is a separate native object owned by the new wrapper, so edits to it
            // do not affect this set.
            IntPtr ptr = UnsafeNativeMethods.ConstraintsDuplicate(ConstPointer());
            if (ptr == IntPtr.Zero)
                return null;
            return new Constraints(ptr);
        }

        public void Clear()
        {
            UnsafeNativeMethods.ConstraintsClear(NonConstPointer());
        }

        /// <summary>
        /// Replaces all objects ids with new ids so values will be unique
        /// </summary>
        public void MakeUnique()
        {
            UnsafeNativeMethods.ConstraintsMakeUnique(NonConstPointer());
        }

        /// <summary>
        /// Returns a list of all object ids that are referenced in ObjectIdentifer
        /// </summary>
        public Guid[] AllAssociatedObjects
        {
            get
            {
                using (var simple_array = new SimpleArrayGuid())
                {
                    IntPtr ptrArray = simple_array.NonConstPointer();
                    UnsafeNativeMethods.ConstraintsGetAllAssociatedObjects(ConstPointer(), ptrArray);
                    return simple_array.ToArray();
                }
            }
        }

        public void UdpateObjectId(Guid oldObjectId, Guid newObjectId)
        {
            UnsafeNativeMethods.ConstraintsUpdateObjectId(NonConstPointer(), oldObjectId, newObjectId);
        }

        public ConstraintsUI.ConstraintsSDK.Solver.IConstraintsSolver Solver()
        {
            IntPtr solver_ptr = UnsafeNativeMethods.ConstraintsGetSolver(ConstPointer());
            if (solver_ptr != IntPtr.Zero)
                return new ConstraintsUI.ConstraintsSDK.Solver.IConstraintsSolver(solver_ptr);
            return null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static readonly Guid SketchConstraintsTypeId = new Guid("92A493AF-DAB8-48A0-BB0E-BB2A1DAC426D");

        internal override IntPtr _InternalGetConstPointer()
        {
            // For a set owned by a sketch plane the pointer is looked up again on each access, so
            // it reflects the plane's current set; with no plane it is zero.
            SketchPlaneObject obj = m__parent as SketchPlaneObject;
            if (obj != null)
                return UnsafeNativeMethods.ConstraintsSketchPlaneGetSketchConstraints(obj.ConstPointer());
            return IntPtr.Zero;
        }

        internal override IntPtr _InternalDuplicate(out bool applymempressure)
        {
            // Duplicating detaches this wrapper from its sketch plane, so later edits go to its
            // own copy and not to the plane's set.
            applymempressure = true;
            IntPtr ptr = UnsafeNativeMethods.ConstraintsDuplicate(ConstPointer());
            m__parent = null;
            return ptr;
        }

        /// <summary>
        /// Both lookups return null when there is no document or no sketch plane matches.
        /// </summary>
        public static Constraints FindConstraintsById(Rhino.RhinoDoc doc, Guid id)
        {
            if (doc == null) return null;
            SketchPlaneObject obj = SketchPlaneObject.FindSketchPlaneObjectForConstraints(doc, id);
            if (obj != null)
                return obj.SketchConstraints;
            return null;
        }

        public static Constraints FindConstraintsForObject(Rhino.RhinoDoc doc, Guid objectId)
        {
            if (doc == null) return null;
            SketchPlaneObject obj = SketchPlaneObject.FindSketchPlaneObjectForConstrainedObject(doc, objectId);
            if (obj != null)
                return obj.SketchConstraints;
            return null;
        }
    }
}
