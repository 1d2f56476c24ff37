// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayUint, a list of numbers passed to and from native calls.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayUint : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    readonly List<uint> m_items = new List<uint>();

    public SimpleArrayUint() { }

    public IntPtr NonConstPointer() => m_pointer.Get(this);
    public uint[] ToArray() => m_items.ToArray();

    public void Dispose() => m_pointer.Dispose();
  }
}
