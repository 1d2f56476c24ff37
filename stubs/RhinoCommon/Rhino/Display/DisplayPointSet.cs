// Stand-in for the host SDK: Rhino.Display.DisplayPointSet, a set of display points made ready for drawing.
// There is no graphics memory here: the set keeps a copy of its points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Display
{
  public class DisplayPointSet : IDisposable
  {
    DisplayPoint[] m_points;

    DisplayPointSet(DisplayPoint[] points)
    {
      m_points = points;
    }

    public static DisplayPointSet Create(IEnumerable<DisplayPoint> points) =>
      points == null ? null : new DisplayPointSet(points.ToArray());

    public void Dispose() => m_points = Array.Empty<DisplayPoint>();
  }
}
