using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Flattens several arrays of poles or holes into one array, skipping null groups and null poles.
  /// It returns null instead of an empty array when nothing is collected, so callers must handle
  /// null.
  /// </summary>
  internal static class Topology
  {
    public static Pole[] MergePoles(params Pole[][] operands)
    {
      List<Pole> list = null;
      foreach (var pole in operands)
      {
        if (pole is null)
          continue;
        foreach (var item in pole)
        {
          if (item is null) continue;
          if (list is null) list = new System.Collections.Generic.List<Pole>();
          list.Add(item);
        }
      }

      return list?.ToArray();
    }

    public static Interval[] MergeHoles(params Interval[][] operands)
    {
      List<Interval> list = null;
      foreach (var hole in operands)
      {
        if (hole is null) continue;
        foreach (var item in hole)
        {
          // The list is created only on the first item, so input that is all null or all empty
          // yields null.
          if (list is null) list = new List<Interval>();
          list.Add(item);
        }
      }

      return list?.ToArray();
    }
  }
}
