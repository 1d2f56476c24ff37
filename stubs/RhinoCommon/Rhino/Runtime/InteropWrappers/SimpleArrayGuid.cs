// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayGuid, a list of ids passed to and from native calls.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayGuid : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    readonly List<Guid> m_items = new List<Guid>();

    public SimpleArrayGuid() { }

    public SimpleArrayGuid(IEnumerable<Guid> values)
    {
      m_items.AddRange(values);
    }

    public int Count => m_items.Count;
    public IntPtr NonConstPointer() => m_pointer.Get(this);
    public Guid[] ToArray() => m_items.ToArray();

    public void Dispose() => m_pointer.Dispose();
  }
}
