// Stand-in for the host SDK: Rhino.Geometry.Collections.SubDVertexList, the control net vertexs of a SubD.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class SubDVertexList : IEnumerable<SubDVertex>
  {
    readonly SubD _subd;
    internal SubDVertexList(SubD subd) { _subd = subd; }

    public int Count => _subd._vertices.Count;
    public SubDVertex Find(int id) => _subd._vertices.FirstOrDefault(x => x.Id == (uint)id);
    public SubDVertex Find(uint id) => _subd._vertices.FirstOrDefault(x => x.Id == id);

    /// <summary>Tags the vertices with these ids; returns how many were found.</summary>
    public int SetVertexTags(IEnumerable<int> vertexIds, SubDVertexTag tag)
    {
      int count = 0;
      foreach (var vertex in vertexIds.Select(Find).Where(v => v != null))
      {
        vertex.Tag = tag;
        count++;
      }
      return count;
    }
    public SubDVertex First => _subd._vertices.FirstOrDefault();
    public IEnumerator<SubDVertex> GetEnumerator() => _subd._vertices.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
