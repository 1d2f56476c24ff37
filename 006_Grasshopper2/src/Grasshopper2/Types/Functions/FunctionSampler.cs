using System;
using System.Collections.Generic;
using System.Diagnostics;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Samples a function on a fixed grid in coarse-to-fine passes and turns the samples into
  /// polylines that break at NaN values and at known pole locations. The _x, _y and _s arrays share
  /// one index.
  /// </summary>
  public sealed class FunctionSampler
  {
    /// <remarks>Aligned</remarks>
    private readonly double[] _x;
    /// <remarks>Aligned</remarks>
    private readonly double[] _y;
    /// <summary>
    /// _p[i] is the location of a pole.
    /// Without poles _p contains a single value beyond the sampled domain,
    /// therefore _p is always a non-null &amp; non-empty array of values.
    /// </summary>
    private readonly double[] _p;
    /// <summary>
    /// _s[i] is the state of sampling at i.
    /// Allowable values are 0, 1, 2.
    /// 0: Not yet sampled
    /// 1: Sampled OK
    /// 2: Sampled but returned NaN
    /// </summary>
    /// <remarks>Aligned</remarks>
    private readonly byte[] _s;
    private const byte Available = 1;
    private const byte Undefined = 2;

    /// <summary>
    /// Poles come from the function itself and are limited to the open interval (x0, x1). A pole
    /// exactly on a boundary is dropped because the graph already ends there.
    /// </summary>
    public FunctionSampler(double x0, double x1, double y0, double y1, int samples, Function function)
      : this(x0, x1, y0, y1, samples, function.Y)
    {
      // Move all pole locations to the fields of this sampler.
      Pole[] poles = function.Poles(x0, x1);
      if (poles.IsNullOrEmpty())
        _p = new[] { X1 + 1.0 };
      else
      {
        poles = poles.RemoveAll(pole => pole.Location <= x0 || pole.Location >= x1);
        if (poles.IsNullOrEmpty())
          _p = new[] { X1 + 1.0 };
        else
        {
          _p = poles.Convert(pole => pole.Location);
          // GraphSegments walks the poles forward only, so _p must be in ascending order.
          Array.Sort(_p);
        }
      }
    }

    private readonly object _samplingLock = new object();

    /// <summary>
    /// At least 16 samples are taken whatever the caller asks for. Bounds given in either order are
    /// normalised to min and max.
    /// </summary>
    public FunctionSampler(double x0, double x1, double y0, double y1, int samples, Func<double, double> function)
    {
      Function = function ?? throw new ArgumentNullException(nameof(function));

      X0 = Math.Min(x0, x1);
      X1 = Math.Max(x0, x1);
      Y0 = Math.Min(y0, y1);
      Y1 = Math.Max(y0, y1);
      _x = FloatingPointExtensionMethods.ArrayTo(X0, X1, Math.Max(samples, 16));
      _y = new double[_x.Length];
      _s = new byte[_x.Length];
      // The default of "no pole" is replaced by the Function-based constructor when it finds
      // poles.
      _p = new[] { X1 + 1.0 };

      // Level 0 means nothing has been sampled yet. Every GraphSegments call before the first
      // ComputeNextSampling would throw on the unsampled states.
      Level = 0;
    }



    public double X0 { get; }

    public double X1 { get; }

    public double Y0 { get; }

    public double Y1 { get; }

    public int Level { get; private set; }

    public Func<double, double> Function { get; }

    /// <summary>
    /// Each call refines once: first a pass with step 32, then steps of 16, 8, 4, 2 and 1. It
    /// returns the time spent, and returns zero once Level reaches 1 because every sample is then
    /// filled.
    /// </summary>
    public TimeSpan ComputeNextSampling()
    {
      if (Level == 1)
        return TimeSpan.Zero;

      var stopwatch = new Stopwatch();
      stopwatch.Start();
      // The lock stops two callers from running the same pass and halving Level twice.
      lock (_samplingLock)
      {
        if (Level <= 0)
          ComputeInitialSampling();
        else if (Level > 1)
          ComputeProgressiveSampling();
      }

      stopwatch.Stop();
      return stopwatch.Elapsed;
    }

    private void ComputeInitialSampling()
    {
      // Compute coarse sampling, stepping by 32.
      for (var i = 0; i < _x.Length; i += 32)
        Sample(i);

      // Also sample at the end of the graph.
      Sample(_x.Length - 1);

      Level = 32;
    }

    private void ComputeProgressiveSampling()
    {
      // When Level is 4, we need to compute samples at i=2,6,10,14,18... avoiding at i=0
      // and i=_x.Length - 1 because those were computed during initial sampling.
      var level = Level;
      var halfLevel = Level / 2;
      // With Level 32 this samples i = 16, 48, 80, and so on. These are the midpoints between
      // earlier samples, so each pass fills exactly the indices that the new step of Level/2 will
      // visit.
      for (var i = halfLevel; i < _x.Length - 1; i += level)
        Sample(i);

      Level = halfLevel;
    }

    private void Sample(int i)
    {
      // Any exception from the function is treated like NaN, so one bad x only breaks the curve at
      // that sample instead of stopping the sampling.
      try
      {
        var x = _x[i];
        var y = Function(x);
        if (double.IsNaN(y))
          _s[i] = Undefined; // sampled, but undefined
        else
          _s[i] = Available; // defined, (was sampled sometime)

        _y[i] = y;
      }
      catch
      {
        _s[i] = Undefined; // sampled, but undefined
        _y[i] = double.NaN;
      }
    }

    /// <summary>
    /// Projects the samples into frame, with y flipped because screen y grows downward. Segments
    /// are split at undefined samples and at poles. The result is lazy and reuses one list, so it
    /// must be enumerated only once, and while Level is unchanged.
    /// </summary>
    public IEnumerable<PointF[]> GraphSegments(RectangleF frame)
    {
      // Level is captured once, so a concurrent refinement cannot change the stride partway
      // through enumeration.
      var level = Level;
      var points = new List<PointF>(_x.Length);

      // This algorithm assumes frame has no internal level offset.
      var x0 = frame.Left;
      var mx = frame.Width / (X1 - X0);
      var y0 = frame.Bottom;
      var my = -frame.Height / (Y1 - Y0);

      // Keep track of the pole we are approaching.
      var poleIndex = 0;
      var pole = _p[poleIndex];
      // Only indices that are multiples of the captured Level have been sampled. Any other state-0
      // index makes the loop below throw.
      for (var i = 0; i < _x.Length; i += level)
      {
        if (_s[i] is Available)
        {
          // If x exceeds the location of the current pole,
          // end the graph here and resume graph on the other of this pole.
          if (_x[i] >= pole)
          {
            if (points.Count > 0)
              yield return CollectPointsAndClear();

            // Keep track of the next pole.
            var hasMorePoles = false;
            // Skips every pole at or before this x, so several poles between two samples close
            // only one segment.
            for (var j = poleIndex + 1; j < _p.Length; j++)
            {
              if (_p[j] <= _x[i]) continue;
              hasMorePoles = true;
              poleIndex = j;
              pole = _p[j];
              break;
            }

            if (!hasMorePoles)
              pole = double.PositiveInfinity;
          }

          var sx = (float)(x0 + (_x[i] - X0) * mx);
          var sy = (float)(y0 + (_y[i] - Y0) * my);
          points.Add(new PointF(sx, sy));
        }
        else if (_s[i] is Undefined)
        {
          if (points.Count > 0)
            yield return CollectPointsAndClear();
        }
        else
          throw new InvalidOperationException($"_s[{i}] = {_s[i]} is not a valid state at this point in time.");
      }

      if (points.Count > 0)
        yield return CollectPointsAndClear();

      PointF[] CollectPointsAndClear()
      {
        // This method has side effects! It returns points.ToArray() but
        // it also clears our internal points collection.
        var result = points.ToArray();
        points.Clear();
        return result;
      }
    }

    /// <summary>
    /// Same splitting as the screen overload but in function coordinates. Each finished segment is
    /// also stretched toward an adjacent pole so that the curve visibly shoots off.
    /// </summary>
    public IEnumerable<Point2d[]> GraphSegments()
    {
      var level = Level;
      var points = new List<Point2d>(_x.Length);

      // Keep track of the pole we are approaching.
      var poleIndex = 0;
      var pole = _p[poleIndex];
      for (var i = 0; i < _x.Length; i += level)
      {
        if (_s[i] is Available)
        {
          // If x exceeds the location of the current pole,
          // end the graph here and resume graph on the other of this pole.
          if (_x[i] >= pole)
          {
            if (points.Count > 0)
              yield return CollectPointsAndClear();

            // Keep track of the next pole.
            var hasMorePoles = false;
            for (var j = poleIndex + 1; j < _p.Length; j++)
            {
              if (_p[j] <= _x[i]) continue;
              hasMorePoles = true;
              poleIndex = j;
              pole = _p[j];
              break;
            }

            if (!hasMorePoles)
              pole = double.PositiveInfinity;
          }

          points.Add(new Point2d(_x[i], _y[i]));
        }
        else if (_s[i] is Undefined)
        {
          if (points.Count > 0)
            yield return CollectPointsAndClear();
        }
        else
          throw new InvalidOperationException($"_s[{i}] = {_s[i]} is not a valid state at this point in time.");
      }

      if (points.Count > 0)
        yield return CollectPointsAndClear();

      Point2d[] CollectPointsAndClear()
      {
        // This method has side effects! It returns points.ToArray() but
        // it also clears our internal points collection.
        GrowStartToPole(points);
        GrowEndToPole(points);
        var result = points.ToArray();
        points.Clear();
        return result;
      }
    }

    /// <summary>
    /// When a segment of three or more points starts within one sample spacing after a pole, a
    /// point 100000 units further out is prepended at the pole's x. The direction follows the first
    /// two points' slope.
    /// </summary>
    private void GrowStartToPole(List<Point2d> segment)
    {
      if (segment.Count <= 2)
        return; // Covers case when segment.Count <= 0

      var p1 = segment[0];
      if (p1.X.Equals(_x[0]))
        return; // This segment starts at the function domain's start.

      var p2 = segment[1];
      var m = p2.X - p1.X; // this is the x-distance between each sample, could be determined through Level if necessary

      for (var i = 0; i < _p.Length; i++)
      {
        // The poles are sorted, so once one lies past the segment start, none of the poles that
        // follow can be within reach.
        if (_p[i] > p1.X)
          return; // go into p1.X -> _p[i]

        if (p1.X - _p[i] < m)
        {
          if (p1.Y < p2.Y)
            segment.Insert(0, new Point2d(_p[i], p1.Y - 100000));
          else
            segment.Insert(0, new Point2d(_p[i], p1.Y + 100000));
          return;
        }

      }
    }

    /// <summary>
    /// The mirror of GrowStartToPole. Only the first pole after the segment's end is considered,
    /// and points are appended rather than inserted.
    /// </summary>
    private void GrowEndToPole(List<Point2d> segment)
    {
      if (segment.Count <= 2)
        return; // Covers case when segment.Count <= 0

      var lastIndex = segment.Count - 1;
      var p1 = segment[lastIndex];
      if (p1.X.Equals(_x.Last()))
        return; // This segment ends at the function domain's end.

      var p2 = segment[lastIndex - 1];
      var m = p1.X - p2.X; // this is the x-distance between samples, could be determined through Level

      for (var i = 0; i < _p.Length; i++)
      {
        if (_p[i] <= p1.X)
          continue;

        if (_p[i] - p1.X < m)
        {
          if (p1.Y < p2.Y)
            segment.Add(new Point2d(_p[i], p1.Y - 100000));
          else
            segment.Add(new Point2d(_p[i], p1.Y + 100000));
          return;
        }

        // The nearest later pole is more than one spacing away, so the sorted order means none of
        // the others can qualify.
        break;
      }
    }
  }
}
