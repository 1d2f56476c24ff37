// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayPoint3d, a list of points passed to and from native calls.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayPoint3d : IDisposable
  {
    readonly ManagedPointer m_pointer = new ManagedPointer();
    readonly List<Point3d> m_items = new List<Point3d>();

    public SimpleArrayPoint3d() { }

    public SimpleArrayPoint3d(IEnumerable<Point3d> pts)
    {
      m_items.AddRange(pts);
    }

    public int Count => m_items.Count;
    public IntPtr NonConstPointer() => m_pointer.Get(this);
    public Point3d[] ToArray() => m_items.ToArray();

    public void Dispose() => m_pointer.Dispose();
  }
}
