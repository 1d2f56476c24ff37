// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayPoint3d, a point list shared
// with native code. The points are kept in managed memory; with no native core the pointer is
// IntPtr.Zero and native code fills in nothing.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayPoint3d : IDisposable
  {
    private readonly List<Point3d> m_items;

    public SimpleArrayPoint3d()
    {
      m_items = new List<Point3d>();
    }

    public SimpleArrayPoint3d(IEnumerable<Point3d> items)
    {
      m_items = new List<Point3d>(items);
    }

    public IntPtr NonConstPointer() => IntPtr.Zero;

    public Point3d[] ToArray() => m_items.ToArray();

    public void Dispose() => m_items.Clear();
  }
}
