// Stand-in for the host SDK: Rhino.Geometry.Collections.SubDEdgeList, the control net edges of a SubD.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class SubDEdgeList : IEnumerable<SubDEdge>
  {
    readonly SubD _subd;
    internal SubDEdgeList(SubD subd) { _subd = subd; }

    public int Count => _subd._edges.Count;
    public SubDEdge Find(int id) => _subd._edges.FirstOrDefault(x => x.Id == (uint)id);
    public SubDEdge Find(uint id) => _subd._edges.FirstOrDefault(x => x.Id == id);

    /// <summary>Tags the edges with these ids; returns how many were found.</summary>
    public int SetEdgeTags(IEnumerable<int> edgeIds, SubDEdgeTag tag)
    {
      int count = 0;
      foreach (var edge in edgeIds.Select(Find).Where(e => e != null))
      {
        edge.Tag = tag;
        count++;
      }
      return count;
    }
    public SubDEdge First => _subd._edges.FirstOrDefault();
    public IEnumerator<SubDEdge> GetEnumerator() => _subd._edges.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
