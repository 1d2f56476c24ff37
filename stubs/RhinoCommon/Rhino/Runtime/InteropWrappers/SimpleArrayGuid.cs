// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayGuid, a list of ids handed to
// native code. The ids are kept in managed memory; with no native core the pointer is IntPtr.Zero.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayGuid : IDisposable
  {
    private readonly List<Guid> m_items;

    public SimpleArrayGuid(IEnumerable<Guid> values)
    {
      m_items = new List<Guid>(values);
    }

    public IntPtr NonConstPointer() => IntPtr.Zero;

    public void Dispose() => m_items.Clear();
  }
}
