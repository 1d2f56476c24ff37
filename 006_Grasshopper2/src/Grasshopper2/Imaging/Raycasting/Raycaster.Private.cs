/*
 * Holds the worker passes that fill the pixel map. The coarse pass casts one jittered ray per
 * square block and paints the whole block with that colour. The refinement pass adds one ray to
 * every unfinished pixel of a column and returns how many pixels it sampled; the composition code
 * sums these counts to detect that nothing is left. BlankStack answers every query as empty and is
 * handed to the background shader as its object stack.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed partial class Raycaster
  {
    #region private
    private static readonly IObjectStack _blank = new BlankStack();

    private sealed class BlankStack : IObjectStack
    {
      Color IObjectStack.Sample(Ray ray) => Colors.Transparent;
      Color IObjectStack.ContinueAndSample(Ray ray) => Colors.Transparent;
      int IObjectStack.FirstObjectBelow(double x, double y, int startAt) => -1;
      int IObjectStack.FirstObjectAbove(double x, double y, int startAt) => -1;
    }
    private class RaycastingProcess : ParallelProcess<int, int>
    {
      private readonly Raycaster _raycaster;
      private readonly RaycasterSettings _settings;

      public RaycastingProcess(Raycaster raycaster, RaycasterSettings settings)
      {
        _raycaster = raycaster;
        _settings = settings;
      }

      protected override int Process(int x, CancellationToken token)
      {
        Pixel[] column = _raycaster._map[x];
        int count = 0;

        for (int y = 0; y < column.Length; y++)
        {
          Pixel pixel = column[y];
          if (pixel.Completed)
            continue;

          count++;

          Ray ray = pixel.NextRay();

          Color colour = _raycaster.Sample(ray);
          pixel.AddSample(colour, out float difference);
          // A pixel finishes after Longevity consecutive samples that each moved its average by
          // less than Vitality. With the defaults of 1e-6 and 8, any larger change restarts the
          // count of eight.
          if (difference < _settings.Vitality)
            pixel.Consistency++;
          else
            pixel.Consistency = 0;

          if (pixel.Consistency >= _settings.Longevity)
            pixel.Completed = true;
        }

        // Zero means every pixel in this column is already Completed.
        return count;
      }
    }

    private class RaycastingCoarseProcess : ParallelProcess<int, int>
    {
      private readonly Raycaster _raycaster;
      private readonly RaycasterSettings _settings;
      private readonly int _resolution;
      private readonly System.Random _random;

      public RaycastingCoarseProcess(Raycaster raycaster, RaycasterSettings settings, int resolution)
      {
        // Clamped so the loop step below is never zero.
        _resolution = Math.Max(resolution, 1);
        _raycaster = raycaster;
        _settings = settings;
        // One generator is shared by all columns of this pass; the argument asks for MathNet's
        // thread-safe variant.
        _random = new MathNet.Numerics.Random.MersenneTwister(true);
      }

      protected override int Process(int x, CancellationToken token)
      {
        int xDim = _raycaster._map.Length;
        int yDim = _raycaster._map[0].Length;
        if (x >= xDim)
          return 0;

        int count = 0;
        for (int y = 0; y < yDim; y += _resolution)
        {
          count++;

          // Calculate centre of block.
          double u = x + _resolution / 2 + _random.NextDouble();
          // The halving is integer division: with resolution 8, x 16 and y 0, u falls in [20, 21)
          // and v in [4, 5).
          double v = y + _resolution / 2 + _random.NextDouble();

          // Construct a ray.
          Ray ray = new Ray(u, v, int.MaxValue);
          Color colour = _raycaster.Sample(ray);

          // Assign the colour to all pixels in this block.
          for (int i = x; i < Math.Min(x + _resolution, xDim); i++)
          {
            for (int j = y; j < Math.Min(y + _resolution, yDim); j++)
            {
              Pixel pixel = _raycaster._map[i][j];
              // SetColour leaves the pixel holding a single sample, so later refinement continues
              // from N = 1.
              pixel.SetColour(colour);
              pixel.Consistency = 0;
              pixel.Completed = false;
            }
          }
        }
        return count;
      }
    }
    #endregion private
  }
}
