/*
 * Owns a native array of object identifiers that is created when the object is constructed.
 * Identifiers are appended one at a time as an object id and component index, and ToArray copies
 * every element back into managed ConstraintObjectIdentifier values. Count queries the native
 * array each time it is read.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class SimpleConstraintObjectIdentifierArray : CppBase, IDisposable
    {
      public IntPtr CppPtr { get; set; } = IntPtr.Zero;

      public bool CanDelete { get; set; } = true;

      public SimpleConstraintObjectIdentifierArray()
      {
        CppPtr = UnsafeNativeMethods.NewIdentifierArray(); 
      }

      public SimpleConstraintObjectIdentifierArray(IEnumerable<ConstraintObjectIdentifier> identifiers)
      {
        CppPtr = UnsafeNativeMethods.NewIdentifierArray();
        foreach (var identifier in identifiers)
        {
          Append(identifier);
        }
      }

      public int Count => UnsafeNativeMethods.IdentifierArrayCount(CppPtr);

      public ConstraintObjectIdentifier[] ToArray()
      {
        var identifiers = new ConstraintObjectIdentifier[Count];
        // Count is read again from native code on every pass of the loop.
        for (int i = 0; i < Count; ++i)
        {
          var id = Guid.Empty;
          var idx = ComponentIndex.Unset;
          UnsafeNativeMethods.IdentifierArrayAt(CppPtr, i, ref id, ref idx);
          identifiers[i] = new ConstraintObjectIdentifier(id, idx);
        }
        return identifiers;
      }

      public void Append(ConstraintObjectIdentifier identifier)
      {
        UnsafeNativeMethods.IdentifierArrayAppend(CppPtr, identifier.ObjectId, ref identifier.ComponentIndex);
      }

      public bool Disposed { get; set; }
      public void Dispose()
      {
        // Nothing is freed when CanDelete is false; in that case Disposed stays false and the
        // pointer is kept.
        if (!Disposed && CanDelete)
        {
          UnsafeNativeMethods.DeleteIdentifierArray(CppPtr);
          CppPtr = IntPtr.Zero;
          Disposed = true;
        }
      }
    }
}
