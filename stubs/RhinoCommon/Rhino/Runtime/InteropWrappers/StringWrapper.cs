// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.StringWrapper, a string passed to and from native calls.
// Its pointer is the core's wide string as the native stand-ins in stubs/ see it: a block of one field, the
// NUL-terminated UTF-16 text (null for ""). Whoever sets the string frees the old text and puts in text
// allocated with malloc (Marshal.AllocHGlobal's allocator on Linux); the owner frees the last.
using System;
using System.Runtime.InteropServices;

namespace Rhino.Runtime.InteropWrappers
{
  public class StringWrapper : IDisposable
  {
    IntPtr m_pointer;

    public StringWrapper() : this(string.Empty) { }

    public StringWrapper(string s)
    {
      m_pointer = NewString(s);
    }

    public IntPtr NonConstPointer => m_pointer;

    public static void SetStringOnPointer(IntPtr pStringWrapper, string s)
    {
      Marshal.FreeHGlobal(Marshal.ReadIntPtr(pStringWrapper));
      Marshal.WriteIntPtr(pStringWrapper, string.IsNullOrEmpty(s) ? IntPtr.Zero : Marshal.StringToHGlobalUni(s));
    }

    public override string ToString() => GetString(m_pointer);

    public void Dispose()
    {
      DeleteString(m_pointer);
      m_pointer = IntPtr.Zero;
    }

    internal static IntPtr NewString(string s)
    {
      var pointer = Marshal.AllocHGlobal(IntPtr.Size);
      Marshal.WriteIntPtr(pointer, IntPtr.Zero);
      SetStringOnPointer(pointer, s);
      return pointer;
    }

    internal static string GetString(IntPtr pointer) => Marshal.PtrToStringUni(Marshal.ReadIntPtr(pointer)) ?? string.Empty;

    internal static void DeleteString(IntPtr pointer)
    {
      if (pointer == IntPtr.Zero)
        return;
      Marshal.FreeHGlobal(Marshal.ReadIntPtr(pointer));
      Marshal.FreeHGlobal(pointer);
    }
  }
}
