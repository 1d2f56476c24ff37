/*
 * Wraps a Rhino document object that carries a sketch plane surface and its sketch constraints. A
 * wrapper either refers to an object already in a document, kept as the document serial plus the
 * object's runtime serial and looked up on each const access, or holds a newly created native
 * object that Commit hands to native code with a document serial. Static finders locate the object
 * for a constraints set, a constraint or a constrained object and return a document-backed
 * wrapper, or null when nothing is found.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// A Rhino object level wrapper for the cpp SketchPlaneObject class
    /// </summary>
    class SketchPlaneObject : Rhino.Runtime.CommonObject
    {
        /// <summary>
        /// Object runtime serial used with the document serial held in m__parent to look the object
        /// up; it stays 0 for wrappers from the parameterless constructor.
        /// </summary>
        uint runtimeSerial;

        /// <summary>
        /// The document serial is stored as parent with index -1, so _InternalGetConstPointer later
        /// finds it as a boxed uint; sn must be the object's runtime serial in that document.
        /// </summary>
        public SketchPlaneObject(uint docSerial, uint sn)
        {
            ConstructConstObject(docSerial, -1);
            runtimeSerial = sn;
        }

        /// <summary>
        /// Creates a standalone native object, wraps it directly as non-const and registers its
        /// memory with the garbage collector.
        /// </summary>
        public SketchPlaneObject()
        {
            IntPtr pSketchPlaneObject = UnsafeNativeMethods.CreateConstraintsSketchPlaneObject();
            ConstructNonConstObject(pSketchPlaneObject);
            ApplyMemoryPressure();
        }

        public Guid Id
        {
            get
            {
                return UnsafeNativeMethods.ConstraintsSketchPlaneGetId(ConstPointer());
            }
        }

        /// <summary>
        /// Read from the native object, not from the runtimeSerial field.
        /// </summary>
        public uint RuntimeSerialNumber
        {
            get
            {
                return UnsafeNativeMethods.ConstraintsSketchPlaneRuntimeSerial(ConstPointer());
            }
        }

        public PlaneSurface SketchPlane
        {
            get
            {
                // A placeholder surface with unset plane and intervals is filled by the native
                // call, so each get returns a new surface.
                var sketchPlane = new PlaneSurface(Plane.Unset, Interval.Unset, Interval.Unset);
                UnsafeNativeMethods.ConstraintsSketchPlaneObjectGetSketchPlane(ConstPointer(), sketchPlane.NonConstPointer());
                return sketchPlane;
            }
        }

        public void SetSketchPlane(PlaneSurface planeSurface)
        {
            UnsafeNativeMethods.ConstraintsSketchPlaneObjectSetSketchPlane(
                NonConstPointer(),
                planeSurface.ConstPointer()
            );
        }

        /// <summary>
        /// Each access creates a new SketchConstraints wrapper with this object as parent; none is
        /// stored.
        /// </summary>
        public SketchConstraints SketchConstraints
        {
            get { return new SketchConstraints(this); }
        }

        public void SetSketchConstraints(SketchConstraints sketchConstraints)
        {
            UnsafeNativeMethods.ConstraintsSketchPlaneSetSketchConstraints(
                NonConstPointer(),
                sketchConstraints.ConstPointer()    
            );
        }

        /// <summary>
        /// Passes this object and the document's runtime serial to native code and returns the uint
        /// it gives back.
        /// </summary>
        public uint Commit(RhinoDoc doc)
        {
            return UnsafeNativeMethods.ConstraintsSketchPlaneCommit(ConstPointer(), doc.RuntimeSerialNumber);
        }

        /// <summary>
        /// Copies the native object and clears the stored document serial, so the wrapper stops
        /// resolving by lookup and works on the copy.
        /// </summary>
        internal override IntPtr _InternalDuplicate(out bool applymempressure)
        {
            applymempressure = true;
            var ptr = UnsafeNativeMethods.ConstraintsSketchPlaneObjectDuplicate(ConstPointer());
            m__parent = null;
            return ptr;
        }

        /// <summary>
        /// m__parent is a boxed uint only for document-backed wrappers. The object is found anew by
        /// document and runtime serial on each call, and any other parent yields IntPtr.Zero.
        /// </summary>
        internal override IntPtr _InternalGetConstPointer()
        {
            var m = m__parent as uint?;
            if (m != null)
            {
                var docSn = (uint)m;
                return UnsafeNativeMethods.ConstraintsSketchPlaneLookup(docSn, runtimeSerial);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns null for a null doc, when no object is found, or when the found object's runtime
        /// serial is 0; otherwise it returns a wrapper that looks the object up by serials.
        /// </summary>
        public static SketchPlaneObject FindSketchPlaneObjectForConstraints(RhinoDoc doc, Guid constraintsId)
        {
            if (doc == null)
                return null;
            var ptrObj = UnsafeNativeMethods.ConstraintsSketchPlaneObject_FindForConstraints(doc.RuntimeSerialNumber, constraintsId);
            if (ptrObj != IntPtr.Zero)
            {
                var sketchPlaneSn = UnsafeNativeMethods.CRhinoObject_RuntimeSN(ptrObj);
                if (sketchPlaneSn != 0)
                    return new SketchPlaneObject(doc.RuntimeSerialNumber, sketchPlaneSn);
            }
            return null;
        }

        /// <summary>
        /// Same steps as FindSketchPlaneObjectForConstraints, but the native search is by a single
        /// constraint id.
        /// </summary>
        public static SketchPlaneObject FindSketchPlaneObjectForConstraint(RhinoDoc doc, Guid constraintId)
        {
            if (doc == null)
                return null;
            var ptrObj = UnsafeNativeMethods.ConstraintsSketchPlaneObject_FindForConstraint(doc.RuntimeSerialNumber, constraintId);
            if (ptrObj != IntPtr.Zero)
            {
                var sketchPlaneSn = UnsafeNativeMethods.CRhinoObject_RuntimeSN(ptrObj);
                if (sketchPlaneSn != 0)
                    return new SketchPlaneObject(doc.RuntimeSerialNumber, sketchPlaneSn);
            }
            return null;
        }

        /// <summary>
        /// Same steps again, searching by the id of a constrained object.
        /// </summary>
        public static SketchPlaneObject FindSketchPlaneObjectForConstrainedObject(RhinoDoc doc, Guid objectId)
        {
            if (doc == null)
                return null;
            var ptrObj = UnsafeNativeMethods.ConstraintsSketchPlaneObject_FindForConstrainedObject(doc.RuntimeSerialNumber, objectId);
            if (ptrObj != IntPtr.Zero)
            {
                var sketchPlaneSn = UnsafeNativeMethods.CRhinoObject_RuntimeSN(ptrObj);
                if (sketchPlaneSn != 0)
                    return new SketchPlaneObject(doc.RuntimeSerialNumber, sketchPlaneSn);
            }
            return null;
        }

        /// <summary>
        /// Collects the runtime serials of all sketch plane objects in doc into a native uint
        /// array, then wraps each one as a document-backed object; if none are found, the result is
        /// an empty array.
        /// </summary>
        public static SketchPlaneObject[] FindAllSketchPlaneObjects(RhinoDoc doc)
        {
            var snList = new SimpleArrayUint();
            UnsafeNativeMethods.FindAllSketchPlaneObjects(doc.RuntimeSerialNumber, snList.NonConstPointer());
            uint[] items = snList.ToArray();  
            List<SketchPlaneObject> sketchObjects = new List<SketchPlaneObject>();
            foreach (uint item in items)
            {
                sketchObjects.Add(new SketchPlaneObject(doc.RuntimeSerialNumber, item));
            }
            return sketchObjects.ToArray();
        }

        /// <summary>
        /// Asks native code whether the native object behind rhObj is a sketch plane object.
        /// </summary>
        internal static bool IsSketchPlaneObject(RhinoObject rhObj)
        {
            return UnsafeNativeMethods.ConstraintsSketchPlaneObject_IsSketchPlaneObject(rhObj.ConstPointer());
        }
    }
}
