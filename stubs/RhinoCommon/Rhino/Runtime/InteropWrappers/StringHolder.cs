// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.StringHolder, a string a native call fills in.
// Its pointer is the core's wide string, as StringWrapper's is.
using System;

namespace Rhino.Runtime.InteropWrappers
{
  public class StringHolder : IDisposable
  {
    IntPtr m_pointer;

    public StringHolder() { }

    public IntPtr NonConstPointer()
    {
      if (m_pointer == IntPtr.Zero)
        m_pointer = StringWrapper.NewString(null);
      return m_pointer;
    }

    public static string GetString(IntPtr pStringHolder) => pStringHolder == IntPtr.Zero ? null : StringWrapper.GetString(pStringHolder);

    public override string ToString() => m_pointer == IntPtr.Zero ? string.Empty : StringWrapper.GetString(m_pointer);

    public void Dispose()
    {
      StringWrapper.DeleteString(m_pointer);
      m_pointer = IntPtr.Zero;
    }
  }
}
