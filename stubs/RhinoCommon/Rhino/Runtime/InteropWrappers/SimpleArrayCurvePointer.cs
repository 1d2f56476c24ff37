// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer, a curve list that
// native code fills. With no native core the pointer is IntPtr.Zero and the list stays empty.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Runtime.InteropWrappers
{
  public class SimpleArrayCurvePointer : IDisposable
  {
    private readonly List<Curve> m_items = new List<Curve>();

    public IntPtr NonConstPointer() => IntPtr.Zero;

    public Curve[] ToNonConstArray() => m_items.ToArray();

    public void Dispose() => m_items.Clear();
  }
}
