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
    public SubDEdge First => _subd._edges.FirstOrDefault();
    public IEnumerator<SubDEdge> GetEnumerator() => _subd._edges.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
