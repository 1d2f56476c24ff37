// Stand-in for the host SDK: the native pointers the interop wrappers hand out. There is no native core
// here: a wrapper's pointer is a GC handle to the wrapper itself, so the wrapper's static readers can
// find it again from the pointer.
using System;
using System.Runtime.InteropServices;

namespace Rhino.Runtime.InteropWrappers
{
  internal sealed class ManagedPointer : IDisposable
  {
    GCHandle m_handle;

    public IntPtr Get(object owner)
    {
      if (!m_handle.IsAllocated)
        m_handle = GCHandle.Alloc(owner);
      return GCHandle.ToIntPtr(m_handle);
    }

    public static T Resolve<T>(IntPtr pointer) where T : class =>
      pointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(pointer).Target as T;

    public void Dispose()
    {
      if (m_handle.IsAllocated)
        m_handle.Free();
    }
  }
}
