/*
 * Holds a native solver pointer and forwards each call to it. Documents are passed by their
 * runtime serial number and the display pipeline by its native pointer, and each call returns the
 * native success flag. Dispose deletes the native solver once and then zeroes the pointer; later
 * Dispose calls do nothing.
 */
using System;
using Rhino;

namespace ConstraintsUI.ConstraintsSDK.Solver
{
    internal sealed class IConstraintsSolver : IDisposable
    {
        bool disposed;

        IntPtr cppPtr = IntPtr.Zero;
        internal IConstraintsSolver(IntPtr ptr)
        {
            cppPtr = ptr;
        }

        public bool Setup(RhinoDoc doc)
        {
            return UnsafeNativeMethods.IConstraintsSolverSetup(cppPtr, doc.RuntimeSerialNumber);
        }

        public bool Solve()
        {
            return UnsafeNativeMethods.IConstraintsSolverSolve(cppPtr);
        }

        public bool DrawSolutionPreview(Rhino.Display.DisplayPipeline pipe)
        {
            return UnsafeNativeMethods.IConstraintsSolverDrawSolutionPreview(cppPtr, pipe.NonConstPointer());
        }

        public bool CommitSolutionToDocument(RhinoDoc doc)
        {
            return UnsafeNativeMethods.IConstraintsSolverCommitSolutionToDocument(cppPtr, doc.RuntimeSerialNumber);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                UnsafeNativeMethods.DeleteIConstraintsSolver(cppPtr);
                cppPtr = IntPtr.Zero;
                disposed = true;
            }
        }
    }
}
