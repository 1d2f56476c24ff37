/*
 * Fills column-major value buffers in parallel, one column per Process call, by passing each
 * cell's integer x and y plus normalised u and v to a shader delegate. The scale and rotate
 * shaders each return a displacement per cell: the coordinate a cell maps to, minus the cell's own
 * coordinate. They only read state set in their constructors, so concurrent columns can share one
 * instance.
 */
using Grasshopper.Imaging.Shaders;
using Grasshopper.Parallel;
using System;
using System.Threading;

namespace Grasshopper.Imaging
{
  public sealed partial class NumberMap
  {
    #region Shader Delegates

    /// <summary>
    /// Parallel process for shader implementation.
    /// </summary>
    private sealed class ParallelShader : ParallelProcess<bool, int>
    {
      private readonly NumberMapShader _shader;
      private readonly double[][] _map;
      private readonly int _height;
      private readonly double _factorX;
      private readonly double _factorY;

      /// <summary>
      /// Create a new shader process.
      /// </summary>
      /// <param name="map">Map buffer.</param>
      /// <param name="shader">Implementation.</param>
      public ParallelShader(double[][] map, NumberMapShader shader)
      {
        _map = map;
        _shader = shader;
        _height = map[0].Length;
        // Dividing by width minus one makes u reach exactly 1.0 in the last column; for example
        // width 5 gives 0.25, so x=4 yields u=1. Math.Max keeps a single-column map from dividing
        // by zero and gives u=0 there.
        _factorX = 1f / Math.Max(1, map.Length - 1);
        _factorY = 1f / Math.Max(1, map[0].Length - 1);
      }

      protected override bool Process(int x, CancellationToken token)
      {
        var u = x * _factorX;
        for (var y = 0; y < _height; y++)
        {
          var v = y * _factorY;
          // Each call writes only column x, so parallel calls for different columns never touch
          // the same array.
          _map[x][y] = _shader(x, y, u, v);
        }

        return true;
      }
    }

    #endregion

    #region Scale functionality

    private sealed class ScaleShaderX
    {
      private readonly double _origin;
      private readonly double _factor;

      public ScaleShaderX(double origin, double factor)
      {
        _origin = origin;
        // Stores the reciprocal, so the mapped coordinate shrinks toward the origin by the
        // requested factor.
        _factor = 1 / factor;
      }

      /// <summary>
      /// With origin 0 and factor 2, x=10 gives 0 + 10*0.5 - 10 = -5.
      /// </summary>
      public double Apply(int x, int y, double u, double v) => (_origin + (x - _origin) * _factor) - x;
    }

    private sealed class ScaleShaderY
    {
      private readonly double _origin;
      private readonly double _factor;

      public ScaleShaderY(double origin, double factor)
      {
        _origin = origin;
        _factor = 1 / factor;
      }

      public double Apply(int x, int y, double u, double v) => (_origin + (y - _origin) * _factor) - y;
    }

    #endregion

    #region Orbit functionality

    private sealed class RotateShaderX
    {
      private readonly double _originX;
      private readonly double _originY;
      private readonly double _angle;

      public RotateShaderX(double originX, double originY, double angle)
      {
        _originX = originX;
        _originY = originY;
        _angle = angle;
      }

      public double Apply(int x, int y, double u, double v)
      {
        // A cell exactly on the pivot gets zero displacement.
        if (_originX.Equals(x) && _originY.Equals(y)) return 0.0;

        var locX = x - _originX;
        var locY = y - _originY;
        var dist = Math.Sqrt(locX * locX + locY * locY);
        var ang = (Math.Atan2(locY, locX) + _angle);
        // With pivot (0,0), point (1,0) and angle π/2, dist is 1 and cos is about 0, giving 0 - 1
        // = -1.
        return _originX + dist * Math.Cos(ang) - x;
      }
    }

    private sealed class RotateShaderY
    {
      private readonly double _originX;
      private readonly double _originY;
      private readonly double _angle;

      public RotateShaderY(double originX, double originY, double angle)
      {
        _originX = originX;
        _originY = originY;
        _angle = angle;
      }

      public double Apply(int x, int y, double u, double v)
      {
        if (_originX.Equals(x) && _originY.Equals(y)) return 0.0;

        var locX = x - _originX;
        var locY = y - _originY;
        var dist = Math.Sqrt(locX * locX + locY * locY);
        var ang = (Math.Atan2(locY, locX) + _angle);
        // The same example gives sin 1, so 0 + 1 - 0 = 1.
        return _originY + dist * Math.Sin(ang) - y;
      }
    }

    #endregion
  }
}
