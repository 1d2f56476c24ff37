/*
 * Turns native constraint notifications into static .NET events. Each private *Func method is the
 * target of one of the delegate fields at the bottom of the class; when native code calls that
 * delegate, the method builds an event-args object from the raw document serial number and native
 * pointers and raises the matching event with a null sender. The args classes turn the serial into
 * a RhinoDoc and wrap the pointers as Constraints or Constraint objects. Subscribers attach
 * through the public events, whose accessors forward to private static backing events.
 */
using System;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// All state is static, so a handler added here receives the notifications for every document.
    /// The docSerial carried in each args object is the only way to tell documents apart.
    /// </summary>
    internal static class ConstraintsEventWatcher
    {
        /// <summary>
        /// Private backing event; the public OnConstraintAdded accessors below only add or remove
        /// handlers on it, so only code inside this class can raise it.
        /// </summary>
        static event EventHandler<ConstraintAddRemEventArgs> onConstraintAdded;
        public static event EventHandler<ConstraintAddRemEventArgs> OnConstraintAdded
        {
            add { onConstraintAdded += value; }
            remove { onConstraintAdded -= value; }
        }
        /// <summary>
        /// The parameter order (serial, container pointer, constraint pointer) must match the
        /// ConstraintAddRemProc delegate signature, because native code calls this method through
        /// that delegate.
        /// </summary>
        static private void OnConstraintAddedFunc(uint docSerial, IntPtr Constraints, IntPtr Constraint)
        {
            // With no subscribers, the null-conditional call skips the invoke, so no args object
            // is built and the native pointers are never wrapped.
            onConstraintAdded?.Invoke(null, new ConstraintAddRemEventArgs(docSerial, Constraints, Constraint));
        }

        static event EventHandler<ConstraintAddRemEventArgs> onConstraintRemoved;
        public static event EventHandler<ConstraintAddRemEventArgs> OnConstraintRemoved
        {
            add { onConstraintRemoved += value; }
            remove { onConstraintRemoved -= value; }
        }
        static private void OnConstraintRemovedFunc(uint docSerial, IntPtr Constraints, IntPtr Constraint)
        {
            onConstraintRemoved?.Invoke(null, new ConstraintAddRemEventArgs(docSerial, Constraints, Constraint));
        }

        static event EventHandler<ConstraintChangedEventArgs> onConstraintChanged;
        public static event EventHandler<ConstraintChangedEventArgs> OnConstraintChanged
        {
            add { onConstraintChanged += value; }
            remove { onConstraintChanged -= value; }
        }
        /// <summary>
        /// Receives both the old and the new native constraint pointers; both are wrapped by
        /// ConstraintChangedEventArgs before the handlers run.
        /// </summary>
        static private void OnConstraintChangedFunc(uint docSerial, IntPtr Constraints, IntPtr ConstraintOld, IntPtr ConstraintNew)
        {
            onConstraintChanged?.Invoke(null, new ConstraintChangedEventArgs(docSerial, Constraints, ConstraintOld, ConstraintNew));
        }

        static event EventHandler<ConstraintsChangedArgs> onConstraintsChanged;
        public static event EventHandler<ConstraintsChangedArgs> OnConstraintsChanged
        {
            add { onConstraintsChanged += value; }
            remove { onConstraintsChanged -= value; }
        }
        /// <summary>
        /// Reports a whole container being changed; it carries the old and new container pointers
        /// and no single constraint.
        /// </summary>
        static private void OnConstraintsChangedFunc(uint docSerial, IntPtr ConstraintsOld, IntPtr ConstraintsNew)
        {
            onConstraintsChanged?.Invoke(null, new ConstraintsChangedArgs(docSerial, ConstraintsOld, ConstraintsNew));
        }

        static event EventHandler<ConstraintsAddRemEventArgs> onConstraintsAdded;
        public static event EventHandler<ConstraintsAddRemEventArgs> OnConstraintsAdded
        {
            add { onConstraintsAdded += value; }
            remove { onConstraintsAdded -= value; }
        }
        /// <summary>
        /// Receives only the container pointer, since it reports a whole Constraints container
        /// being added and no single constraint.
        /// </summary>
        static private void OnConstraintsAddedFunc(uint docSerial, IntPtr Constraints)
        {
            onConstraintsAdded?.Invoke(null, new ConstraintsAddRemEventArgs(docSerial, Constraints));
        }

        static event EventHandler<ConstraintsAddRemEventArgs> onConstraintsRemoved;
        public static event EventHandler<ConstraintsAddRemEventArgs> OnConstraintsRemoved
        {
            add { onConstraintsRemoved += value; }
            remove { onConstraintsRemoved -= value; }
        }
        static private void OnConstraintsRemovedFunc(uint docSerial, IntPtr Constraints)
        {
            onConstraintsRemoved?.Invoke(null, new ConstraintsAddRemEventArgs(docSerial, Constraints));
        }

        static event EventHandler<ConstraintWidgetEventArgs> onConstraintWidgetAdded;
        public static event EventHandler<ConstraintWidgetEventArgs> OnConstraintWidgetAdded
        {
            add { onConstraintWidgetAdded += value; }
            remove { onConstraintWidgetAdded -= value; }
        }
        /// <summary>
        /// Widget notifications pass a constraint Guid rather than a native pointer, so nothing is
        /// wrapped here; the args store only the serial number and the id.
        /// </summary>
        static private void OnConstraintWidgetAddedFunc(uint docSerial, Guid constraintId)
        {
            onConstraintWidgetAdded?.Invoke(null, new ConstraintWidgetEventArgs(docSerial, constraintId));
        }

        static event EventHandler<ConstraintWidgetEventArgs> onConstraintWidgetRemoved;
        public static event EventHandler<ConstraintWidgetEventArgs> OnConstraintWidgetRemoved
        {
            add { onConstraintWidgetRemoved += value; }
            remove { onConstraintWidgetRemoved -= value; }
        }
        static private void OnConstraintWidgetRemovedFunc(uint docSerial, Guid constraintId)
        {
            onConstraintWidgetRemoved?.Invoke(null, new ConstraintWidgetEventArgs(docSerial, constraintId));
        }

        // keep references to delegates so they are not garbage collected since they are passed to unmanaged code
        internal static UnsafeNativeMethods.ConstraintAddRemProc ConstraintAddedProc = new UnsafeNativeMethods.ConstraintAddRemProc(OnConstraintAddedFunc);
        internal static UnsafeNativeMethods.ConstraintAddRemProc ConstraintRemovedProc = new UnsafeNativeMethods.ConstraintAddRemProc(OnConstraintRemovedFunc);
        internal static UnsafeNativeMethods.ConstraintChangedProc ConstraintChangedProc = new UnsafeNativeMethods.ConstraintChangedProc(OnConstraintChangedFunc);
        internal static UnsafeNativeMethods.ConstraintsChangedProc ConstraintsChangedProc = new UnsafeNativeMethods.ConstraintsChangedProc(OnConstraintsChangedFunc);
        internal static UnsafeNativeMethods.ConstraintsAddRemProc ConstraintsAddedProc = new UnsafeNativeMethods.ConstraintsAddRemProc(OnConstraintsAddedFunc);
        internal static UnsafeNativeMethods.ConstraintsAddRemProc ConstraintsRemovedProc = new UnsafeNativeMethods.ConstraintsAddRemProc(OnConstraintsRemovedFunc);
        internal static UnsafeNativeMethods.ConstraintWidgetAddRemProc ConstraintWidgetAddedProc = new UnsafeNativeMethods.ConstraintWidgetAddRemProc(OnConstraintWidgetAddedFunc);
        internal static UnsafeNativeMethods.ConstraintWidgetAddRemProc ConstraintWidgetRemovedProc = new UnsafeNativeMethods.ConstraintWidgetAddRemProc(OnConstraintWidgetRemovedFunc);
    }

    /// <summary>
    /// Built only inside ConstraintAddedFunc and ConstraintRemovedFunc. The document and both
    /// wrappers are resolved once, in the constructor.
    /// </summary>
    public class ConstraintAddRemEventArgs
    {
        internal Rhino.RhinoDoc Document;
        internal readonly Constraints Constraints;
        internal readonly Constraint Constraint;
        internal ConstraintAddRemEventArgs(uint docSerial, IntPtr constraintsPtr, IntPtr constraintPtr)
        {
            Document = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial);
            // Constraints.CreateNonConst returns null for a zero pointer and returns a
            // SketchConstraints when the native type id equals SketchConstraintsTypeId; otherwise
            // it returns a plain Constraints.
            Constraints = ConstraintsSDK.Constraints.CreateNonConst(constraintsPtr);
            Constraint = ConstraintsSDK.Constraint.CreateNonConst(constraintPtr);
        }
    }

    public class ConstraintChangedEventArgs
    {
        internal readonly Rhino.RhinoDoc Document;
        internal readonly Constraints Constraints;
        internal readonly Constraint OldConstraint;
        internal readonly Constraint NewConstraint;
        /// <summary>
        /// Wraps both constraint pointers independently, so a handler can compare OldConstraint and
        /// NewConstraint.
        /// </summary>
        internal ConstraintChangedEventArgs(uint docSerial, IntPtr constraintsPtr, IntPtr oldConstraintPtr, IntPtr newConstraintPtr)
        {
            Document = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial);
            Constraints = ConstraintsSDK.Constraints.CreateNonConst(constraintsPtr);
            OldConstraint = Constraint.CreateNonConst(oldConstraintPtr);
            NewConstraint = Constraint.CreateNonConst(newConstraintPtr);
        }
    }

    public class ConstraintsAddRemEventArgs
    {
        internal readonly Rhino.RhinoDoc Document;
        internal readonly Constraints Constraints;
        /// <summary>
        /// Unlike the constraint-level args, this constructor is public, so code outside this class
        /// can build these args from a serial number and a pointer.
        /// </summary>
        public ConstraintsAddRemEventArgs(uint docSerial, IntPtr constraintsPtr)
        {
            Document = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial);
            Constraints = ConstraintsSDK.Constraints.CreateNonConst(constraintsPtr);
        }
    }

    public class ConstraintsChangedArgs
    {
        internal Rhino.RhinoDoc Document;
        internal readonly Constraints OldConstraints;
        internal readonly Constraints NewConstraints;
        /// <summary>
        /// Either container pointer may be zero; CreateNonConst then yields null for that side.
        /// </summary>
        public ConstraintsChangedArgs(uint docSerial, IntPtr oldConstraintsPtr, IntPtr newConstraintsPtr)
        {
            Document = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial);
            OldConstraints = ConstraintsSDK.Constraints.CreateNonConst(oldConstraintsPtr);
            NewConstraints = ConstraintsSDK.Constraints.CreateNonConst(newConstraintsPtr);
        }
    }

    /// <summary>
    /// Keeps the raw serial number and looks the document up in the Doc getter. The other args
    /// classes do that lookup once, in the constructor.
    /// </summary>
    public class ConstraintWidgetEventArgs
    {
        private uint docSerial;
        /// <summary>
        /// Has a private setter, so the id is fixed once the constructor runs.
        /// </summary>
        public Guid ConstraintId { get; private set; } = Guid.Empty;
        public ConstraintWidgetEventArgs(uint docSerial, Guid constraintId)
        {
            this.docSerial = docSerial;
            ConstraintId = constraintId;
        }
        /// <summary>
        /// Runs FromRuntimeSerialNumber again on every read, so repeated reads each perform the
        /// lookup.
        /// </summary>
        public Rhino.RhinoDoc Doc
        {
            get { return Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial); }
        }
    }
}
