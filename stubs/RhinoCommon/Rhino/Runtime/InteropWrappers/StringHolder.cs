// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.StringHolder, a string a native call fills in.
using System;

namespace Rhino.Runtime.InteropWrappers
{
  public class StringHolder : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    internal string m_value = string.Empty;

    public StringHolder() { }

    public IntPtr NonConstPointer() => m_pointer.Get(this);

    public static string GetString(IntPtr pStringHolder) => ManagedPointer.Resolve<StringHolder>(pStringHolder)?.m_value;

    public override string ToString() => m_value;

    public void Dispose() => m_pointer.Dispose();
  }
}
