/*
 * Wraps the native constraint set of a sketch plane, exposing the plane the set lies on and, when
 * built from one, the SketchPlaneObject that holds it.
 */
using System;

using Rhino.Geometry;

using Rhino.Collections;
using Rhino.Runtime.InteropWrappers;

namespace ConstraintsUI.ConstraintsSDK
{
    class SketchConstraints : Constraints
    {
        public SketchConstraints()
          : base(UnsafeNativeMethods.CreateSketchConstraints())
        {
        }

        internal SketchConstraints(SketchPlaneObject obj) : base(obj)
        {
        }

        internal SketchConstraints(IntPtr ptr) : base(ptr)
        {
        }

        public Plane SketchPlane
        {
            get
            {
                // Starts as Plane.Unset, which is returned if the native call leaves it untouched.
                var plane = Plane.Unset;
                UnsafeNativeMethods.SketchConstraintsGetSketchPlane(ConstPointer(), ref plane);
                return plane;
            }
        }


        public SketchPlaneObject SketchPlaneObject
        {
            get
            {
                // Null unless a SketchPlaneObject is stored as parent, as happens through the
                // SketchPlaneObject constructor.
                return m__parent as SketchPlaneObject;
            }
        }
    }
}
