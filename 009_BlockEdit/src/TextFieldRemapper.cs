/*
 * Wraps a native text field remapper bound to one document by runtime serial number. Callers add
 * old/new object id pairs, call Remap, then dispose to free the native handle. A null document
 * leaves the handle zero, so every call becomes a no-op.
 */
using System;
using Rhino;

namespace BlockEdit
{
    public sealed class TextFieldRemapper : IDisposable
    {
        readonly uint m_doc_serial_number;
        IntPtr m_ptr;

        public TextFieldRemapper(RhinoDoc doc)
        {
            m_doc_serial_number = doc?.RuntimeSerialNumber ?? 0;
            m_ptr = (0 == m_doc_serial_number) ? IntPtr.Zero :  UnsafeNativeMethods.CRhTextFieldRemapper_New(m_doc_serial_number);
        }

        public void AddPair(Guid oldObjectId, Guid newObjectId)
        {
            // A pair with an empty id on either side is dropped without notice.
            if (m_ptr != IntPtr.Zero && oldObjectId != Guid.Empty && newObjectId != Guid.Empty)
                UnsafeNativeMethods.CRhTextFieldRemapper_AddPair(m_ptr, m_doc_serial_number, oldObjectId, newObjectId);
        }

        public void Remap()
        {
            if (m_ptr != IntPtr.Zero)
            {
               UnsafeNativeMethods.CRhTextFieldRemapper_Remap(m_ptr);
            }
        }

        public void Dispose()
        {
            Delete();
            GC.SuppressFinalize(this);
        }

        ~TextFieldRemapper()
        {
            Delete();
        }

        private void Delete()
        {
            // Zeroing the handle after deleting it makes a repeated Delete, from a second Dispose
            // or from the finalizer, do nothing.
            if (m_ptr != IntPtr.Zero)
            {
                UnsafeNativeMethods.CRhTextFieldRemapper_Delete(m_ptr);
                m_ptr = IntPtr.Zero;
            }
        }
    }
}
