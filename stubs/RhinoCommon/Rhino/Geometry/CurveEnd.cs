// Stand-in for the host SDK: Rhino.Geometry.CurveEnd (ends of a curve).
using System;

namespace Rhino.Geometry
{
  [Flags]
  public enum CurveEnd
  {
    None = 0,
    Start = 1,
    End = 2,
    Both = 3
  }
}
