// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawing, the result of a hidden line removal.
// Hidden line removal is kernel work: Compute returns a drawing with no segments and no points.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rhino.Geometry
{
  public class HiddenLineDrawing
  {
    HiddenLineDrawing() { }

    public IEnumerable<HiddenLineDrawingSegment> Segments { get; } = new HiddenLineDrawingSegment[0];
    public IEnumerable<HiddenLineDrawingPoint> Points { get; } = new HiddenLineDrawingPoint[0];

    public static HiddenLineDrawing Compute(HiddenLineDrawingParameters parameters, bool multipleThreads,
      IProgress<double> progress, CancellationToken cancelToken)
      => parameters is null ? null : new HiddenLineDrawing();
  }
}
