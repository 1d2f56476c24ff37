// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayInt, a list of integers passed to and from native calls.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayInt : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    readonly List<int> m_items = new List<int>();

    public SimpleArrayInt() { }

    public IntPtr NonConstPointer() => m_pointer.Get(this);
    public int[] ToArray() => m_items.ToArray();

    public void Dispose() => m_pointer.Dispose();
  }
}
