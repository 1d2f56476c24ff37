// Stand-in for the older node editor's SDK: the convex hull solver for planar nodes (monotone chain).
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Geometry
{
  public static class ConvexHull
  {
    public static class Solver
    {
      /// <summary>
      /// Fills hull with the indices of the hull's corner nodes, counter-clockwise; collinear nodes on
      /// an edge are left out. False when there are no nodes.
      /// </summary>
      public static bool Compute(Node2List nodes, List<int> hull)
      {
        if (nodes is null || nodes.Count == 0)
          return false;
        var order = Enumerable.Range(0, nodes.Count).OrderBy(i => nodes[i].x).ThenBy(i => nodes[i].y).ToList();
        if (order.Count < 3)
        {
          hull.AddRange(order);
          return true;
        }
        double Turn(int o, int a, int b) => (nodes[a].x - nodes[o].x) * (nodes[b].y - nodes[o].y) - (nodes[a].y - nodes[o].y) * (nodes[b].x - nodes[o].x);
        var chain = new List<int>();
        foreach (var pass in new[] { order, Enumerable.Reverse(order).ToList() })
        {
          int start = chain.Count;
          foreach (int i in pass)
          {
            while (chain.Count >= start + 2 && Turn(chain[chain.Count - 2], chain[chain.Count - 1], i) <= 0)
              chain.RemoveAt(chain.Count - 1);
            chain.Add(i);
          }
          chain.RemoveAt(chain.Count - 1);
        }
        hull.AddRange(chain);
        return true;
      }
    }
  }
}
