/*
 * Records, for each grid column, the smallest row occluded so far, and tests whether a chain of
 * lumps placed at a cell ends above that row; PointAt turns cells into 200-by-50 spaced points.
 */
using System.Collections.Generic;
using Eto.Drawing;

namespace Grasshopper.Undo
{
  internal sealed class Template
  {
    readonly Dictionary<int, int> _depth = new Dictionary<int, int>();

    public int DepthAt(int x)
    {
      if (_depth.TryGetValue(x, out int depth))
        return depth;
      return int.MaxValue;
    }

    public void Occlude(int x, int y)
    {
      if (_depth.TryGetValue(x, out int depth))
      {
        // Only a smaller row replaces the stored one: with depth 5, Occlude(x, 3) stores 3, while
        // Occlude(x, 7) keeps 5.
        if (y < depth)
          _depth.Remove(x);
        else
          return;
      }
      _depth.Add(x, y);
    }

    public bool IsOccluded(int x, int y)
    {
      return _depth.TryGetValue(x, out int depth) && y >= depth;
    }

    public bool Fits(Lump lump, int x, int y)
    {
      if (!_depth.ContainsKey(x))
        return true;

      // Height is the length of the PrimaryChild chain, so a null lump checks row y itself.
      int lumpHeight = 0;
      while (lump != null)
      {
        lumpHeight++;
        lump = lump.PrimaryChild;
      }

      return !IsOccluded(x, y + lumpHeight);
    }

    public static PointF PointAt(int x, int y) => new PointF(x * 200, y * 50);
  }
}
