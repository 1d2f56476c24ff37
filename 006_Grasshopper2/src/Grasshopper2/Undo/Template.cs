/*
 * Records, for each integer column, the smallest row from which cells count as occluded, and maps
 * grid cells to drawing points 200 units wide and 40 high.
 */
using System.Collections.Generic;

namespace Grasshopper2.Undo
{
  internal sealed class Template
  {
    public int DepthAt(int x) => _depth.TryGetValue(x, out var y) ? y : int.MaxValue;

    public void Occlude(int x, int y)
    {
      // Keeps only the smallest row per column, so occluding column 2 at row 5 and then at row 7
      // leaves 5.
      if (_depth.TryGetValue(x, out var depth))
        if (y < depth)
          _depth.Remove(x);
        else
          return;

      _depth.Add(x, y);
    }

    public bool IsOccluded(int x, int y) =>
      _depth.TryGetValue(x, out var depth) && y >= depth;

    public bool Fits(Lump lump, int x, int y)
    {
      if (!_depth.ContainsKey(x))
        return true;

      var p = 0;
      // Counts the lump and each primary child below it, so a lump with two nested primary
      // children gives p = 3.
      for (; lump is not null; lump = lump.PrimaryChild)
        p++;

      return !IsOccluded(x, y + p);
    }

    public static global::Eto.Drawing.PointF PointAt(int x, int y) =>
      new global::Eto.Drawing.PointF(x * 200, y * 40);

    readonly Dictionary<int, int> _depth = new Dictionary<int, int>();
  }
}
