// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepEdgeList, the edges of a Brep. Splitting
// edges (which re-trims the faces) is a plain stand-in that splits none.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepEdgeList : IEnumerable<BrepEdge>, IReadOnlyList<BrepEdge>
  {
    readonly Brep _brep;
    readonly IList<BrepEdge> _items;

    internal BrepEdgeList(Brep brep) : this(brep, brep._edges) { }
    internal BrepEdgeList(Brep brep, IList<BrepEdge> items) { _brep = brep; _items = items; }

    public int Count => _items.Count;
    public BrepEdge this[int index] => _items[index];

    public int SplitEdgeAtParameters(int edgeIndex, IEnumerable<double> edgeParameters) => 0;

    public IEnumerator<BrepEdge> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
