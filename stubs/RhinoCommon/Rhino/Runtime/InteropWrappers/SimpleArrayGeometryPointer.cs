// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayGeometryPointer, geometry passed to native calls.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayGeometryPointer : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    readonly List<GeometryBase> m_items;

    public SimpleArrayGeometryPointer(IEnumerable<GeometryBase> geometry)
    {
      m_items = new List<GeometryBase>(geometry);
    }

    /// <summary>
    /// GC handle to the wrapper, not RhinoCommon's native array.
    /// </summary>
    public IntPtr ConstPointer() => m_pointer.Get(this);

    public void Dispose() => m_pointer.Dispose();
  }
}
