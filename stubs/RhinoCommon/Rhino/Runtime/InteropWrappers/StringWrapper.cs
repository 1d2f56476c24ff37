// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.StringWrapper, a string passed to and from native calls.
using System;

namespace Rhino.Runtime.InteropWrappers
{
  public class StringWrapper : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    string m_value;

    public StringWrapper() : this(string.Empty) { }

    public StringWrapper(string s)
    {
      m_value = s ?? string.Empty;
    }

    public IntPtr NonConstPointer => m_pointer.Get(this);

    public static void SetStringOnPointer(IntPtr pStringWrapper, string s)
    {
      var target = ManagedPointer.Resolve<object>(pStringWrapper);
      if (target is StringWrapper wrapper)
        wrapper.m_value = s ?? string.Empty;
      else if (target is StringHolder holder)
        holder.m_value = s ?? string.Empty;
    }

    public override string ToString() => m_value;

    public void Dispose() => m_pointer.Dispose();
  }
}
