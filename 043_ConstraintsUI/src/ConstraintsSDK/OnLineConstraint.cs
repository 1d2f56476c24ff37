/*
 * Wraps a native constraint that keeps one object on a line given by two 2D points. The object is
 * read and written as a Guid plus component index through native calls. Endpoints are set as
 * Point2d, while the getters receive a Point3d from native code and keep only X and Y, dropping Z.
 */
using System;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class OnLineConstraint : SketchConstraint
    {
        public OnLineConstraint() : base(UnsafeNativeMethods.CreateOnLineConstraint()) { }

        internal OnLineConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

        internal OnLineConstraint(IntPtr ptr) : base(ptr) { }

        public ConstraintObjectIdentifier Identifier
        {
            get
            {
                var id = Guid.Empty;
                var idx = ComponentIndex.Unset;
                UnsafeNativeMethods.OnLineConstraintGetIdentifier(ConstPointer(), ref id, ref idx);
                return new ConstraintObjectIdentifier(id, idx);
            }

            set
            {
                UnsafeNativeMethods.OnLineConstraintSetIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
            }
        }
        
        public Point2d LineStartPoint
        {
            get
            {
                // Starts as Point3d.Unset before the native getter fills it; only X and Y go into
                // the returned Point2d.
                var pt = Point3d.Unset;
                UnsafeNativeMethods.OnLineConstraintGetStartPoint(ConstPointer(), ref pt);
                return new Point2d(pt.X, pt.Y);
            }
            set
            {
                // The editing panel stores sketch-plane parameters here, not world coordinates.
                UnsafeNativeMethods.OnLineConstraintSetStartPoint(NonConstPointer(), value);
            }
        }

        public Point2d LineEndPoint
        {
            get
            {
                var pt = Point3d.Unset;
                UnsafeNativeMethods.OnLineConstraintGetEndPoint(ConstPointer(), ref pt);
                return new Point2d(pt.X, pt.Y);
            }
            set
            {
                UnsafeNativeMethods.OnLineConstraintSetEndPoint(NonConstPointer(), value);
            }
        }

        public override ConstraintPanel UserInterfacePanel()
        {
            return new OnLineConstraintPanel();
        }
    }
}
